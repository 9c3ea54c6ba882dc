// Stand-in for the host application that loads this plug-in: its data models, NLS messages,
// logging and package transport, with only the members that src/ calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.DataModels
{
    public interface IDescriptor
    {
        string Name { get; }
    }

    public class Descriptor : IDescriptor
    {
        public Descriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class QualifiedDouble
    {
        public QualifiedDouble(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.CurrentCulture);
        }
    }
}

namespace Agilent.B1500.Nls
{
    /// <summary>
    /// A message id with its arguments; the English text is the arguments in words.
    /// </summary>
    public class NlsMessage
    {
        public NlsMessage(string id, params object[] args)
        {
            Id = id;
            Arguments = args;
        }

        public string Id { get; }
        public object[] Arguments { get; }

        public string EnglishValue
        {
            get { return string.Join(" ", Arguments); }
        }
    }

    public class NlsException : Exception
    {
        public NlsException(NlsMessage message)
            : base(message.Id + ": " + message.EnglishValue)
        {
            NlsMessage = message;
        }

        public NlsMessage NlsMessage { get; }
    }
}

namespace Agilent.B1500.Logging.ServiceInterface
{
    public interface ILogWriter
    {
        void Write(LogRecord record);
        void Close();
    }
}

namespace Agilent.B1500.Logging
{
    public class LogRecord
    {
        public LogRecord(NlsMessage message)
        {
            Message = message;
        }

        internal NlsMessage Message { get; }
    }

    public class LoggingServiceProvider
    {
        public ILogWriter CreateLogWriter()
        {
            return new StandardErrorLogWriter();
        }
    }

    /// <summary>
    /// Writes each record's message key and arguments to standard error.
    /// </summary>
    class StandardErrorLogWriter : ILogWriter
    {
        public void Write(LogRecord record)
        {
            Console.Error.WriteLine(string.Join(" ", new object[] { record.Message.Id }.Concat(record.Message.Arguments)));
        }

        public void Close() { }
    }
}

namespace Agilent.B1500.Transport.ServiceInterface
{
    /// <summary>
    /// A package of content: what a setup is imported from, or what records are exported to.
    /// </summary>
    public class PackageTransporter : IDisposable
    {
        internal readonly Stream Content;

        public PackageTransporter(Stream content)
        {
            Content = content;
        }

        public void StoreTo(Stream target)
        {
            Content.CopyTo(target);
        }

        public void Dispose()
        {
            Content.Dispose();
        }
    }
}
