// Stand-in for the outside SCPI framework, which no registry serves: a small
// working replacement written from the calls in src/. This file: instrument errors and sessions.
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;

namespace Agilent.Cdf.Api
{
    /// <summary>
    /// The SCPI error numbers; the text of each is its name in words.
    /// </summary>
    public enum ScpiStatusNumber
    {
        DataTypeError = -104,
        ParameterNotAllowed = -108,
        MissingParameter = -109,
        UndefinedHeader = -113,
        ExecutionError = -200,
        IllegalParameterValue = -224,
    }

    /// <summary>
    /// An entry of the error queue: the code's number, and the code's and the message's texts.
    /// </summary>
    public class InstrumentException : Exception
    {
        internal readonly int Number;

        /// <summary>
        /// Texts come from the resources named by the enum's full type name in its assembly.
        /// </summary>
        public InstrumentException(Enum code, Enum message, params object[] args)
            : base(Text(code) + ";" + string.Format(Text(message), args))
        {
            Number = Convert.ToInt32(code);
        }

        public InstrumentException(ScpiStatusNumber code, Exception ex)
            : this(code, ex.Message)
        { }

        internal InstrumentException(ScpiStatusNumber code, string detail)
            : base(Text(code) + (detail.Length > 0 ? ";" + detail : ""))
        {
            Number = (int)code;
        }

        internal static InstrumentException From(Exception ex)
        {
            return ex as InstrumentException ?? new InstrumentException(ScpiStatusNumber.ExecutionError, ex);
        }

        static string Text(Enum value)
        {
            if (value is ScpiStatusNumber)
                return Regex.Replace(value.ToString(), "(?<=[a-z])[A-Z]", m => " " + m.Value.ToLowerInvariant());
            Type type = value.GetType();
            return new ResourceManager(type.FullName, type.Assembly).GetString(value.ToString());
        }
    }

    /// <summary>
    /// One client connection: its error queue and its pending overlapped operations.
    /// </summary>
    public class SessionId
    {
        static readonly List<SessionId> open = new List<SessionId>();

        readonly Queue<InstrumentException> errors = new Queue<InstrumentException>();
        readonly List<Thread> pending = new List<Thread>();

        internal SessionId()
        {
            lock (open) open.Add(this);
        }

        /// <summary>
        /// Puts the error into the queue of every open session.
        /// </summary>
        public static void PublishEverywhere(InstrumentException ex)
        {
            lock (open)
                foreach (SessionId session in open)
                    session.Push(ex);
        }

        internal void Close()
        {
            lock (open) open.Remove(this);
        }

        internal void Push(Exception ex)
        {
            lock (errors) errors.Enqueue(InstrumentException.From(ex));
        }

        /// <summary>
        /// The oldest entry as &lt;number&gt;,"&lt;text&gt;", or 0,"No error".
        /// </summary>
        internal string NextError()
        {
            lock (errors)
            {
                if (errors.Count == 0)
                    return "0,\"No error\"";
                InstrumentException ex = errors.Dequeue();
                return ex.Number + ",\"" + ex.Message.Replace("\"", "\"\"") + "\"";
            }
        }

        internal void Clear()
        {
            lock (errors) errors.Clear();
        }

        internal void AddPending(Thread operation)
        {
            lock (pending) pending.Add(operation);
        }

        /// <summary>
        /// Waits until every overlapped operation started so far has ended.
        /// </summary>
        internal void WaitPending()
        {
            Thread[] operations;
            lock (pending)
            {
                operations = pending.ToArray();
                pending.Clear();
            }
            foreach (Thread operation in operations)
                operation.Join();
        }
    }
}
