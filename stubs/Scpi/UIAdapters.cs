// Stand-in for the outside SCPI framework, which no registry
// serves: a small working replacement written from the calls in src/. This file: the actions
// that call a handler with the values of its settings.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    public abstract class UIAction
    {
        readonly Delegate handler;
        readonly IScpiSetting result;
        readonly IScpiSetting[] settings;

        protected UIAction(Delegate handler, IScpiSetting result, IScpiSetting[] settings)
        {
            this.handler = handler;
            this.result = result;
            this.settings = settings ?? new IScpiSetting[0];
        }

        /// <summary>
        /// Calls the handler with the settings' values and keeps its return in the result.
        /// </summary>
        internal virtual void Invoke(SessionId session)
        {
            object value = Call(Arguments(null));
            if (result != null)
                result.Value = value;
        }

        protected object[] Arguments(OverlappedOperationEvent overlapped)
        {
            return settings.Select(s => s == OverlappedOperationEventDataElement.Instance ? overlapped : s.Value).ToArray();
        }

        protected object Call(object[] arguments)
        {
            try
            {
                return handler.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }

    public class CommandUIAction : UIAction
    {
        public CommandUIAction(Delegate handler, IScpiSetting result, params IScpiSetting[] settings)
            : base(handler, result, settings)
        { }
    }

    public class QueryUIAction : UIAction
    {
        public QueryUIAction(Delegate handler, IScpiSetting result, params IScpiSetting[] inputs)
            : base(handler, result, inputs)
        { }
    }

    /// <summary>
    /// Runs the handler on its own thread with a new OverlappedOperationEvent; the parser goes on
    /// once the handler sets the event or ends, and *OPC? waits for the thread.
    /// </summary>
    public class OverlappedOperationUIAction : CommandUIAction
    {
        public OverlappedOperationUIAction(Delegate handler, IScpiSetting result, params IScpiSetting[] settings)
            : base(handler, result, settings)
        { }

        internal override void Invoke(SessionId session)
        {
            OverlappedOperationEvent overlapped = new OverlappedOperationEvent();
            object[] arguments = Arguments(overlapped);
            Thread operation = new Thread(() =>
            {
                try { Call(arguments); }
                catch (Exception ex) { session.Push(ex); }
                finally { overlapped.Set(); }
            });
            operation.IsBackground = true;
            session.AddPending(operation);
            operation.Start();
            overlapped.Released.WaitOne();
        }
    }
}
