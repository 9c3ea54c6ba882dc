/*
 * Provides static trace entry points at four severity levels, all backed by one shared trace
 * source, plus helpers that build a timestamped, thread-tagged message and a text dump of the
 * current call stack. Each level method carries the Conditional TRACE attribute, so in builds
 * without that symbol the compiler drops its call sites, including evaluation of their arguments.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;

namespace Agilent.B1500.RemoteControl
{
    /// <summary>
    /// This implementation intends to provide a convenient way to output remote-control-related trace messages, which also
    /// provides information such as thread number and "calling stack".
    /// </summary>
    public static class RemoteTracer
    {
        /// <summary>
        /// Created once in the static constructor and shared by every level method; its listeners
        /// and switch are looked up in the application configuration under the name given to the
        /// constructor.
        /// </summary>
        private static readonly TraceSource source;

        static RemoteTracer()
        {
            source = new TraceSource("RemoteTraceSource");
        }

        [Conditional("TRACE")]
        [SwitchAttribute("RemoteTraceSourceSwitch", typeof(SourceSwitch))]
        public static void Critical(string format, params object[] args)
        { source.Flush(); }

        [Conditional("TRACE")]
        [SwitchAttribute("RemoteTraceSourceSwitch", typeof(SourceSwitch))]
        public static void Error(string format, params object[] args)
        { source.Flush(); }

        [Conditional("TRACE")]
        [SwitchAttribute("RemoteTraceSourceSwitch", typeof(SourceSwitch))]
        public static void Warning(string format, params object[] args)
        { source.Flush(); }

        [Conditional("TRACE")]
        [SwitchAttribute("RemoteTraceSourceSwitch", typeof(SourceSwitch))]
        public static void Inform(string format, params object[] args)
        { source.Flush(); }

        private static string ComposeMessage(string format, params object[] args)
        {
            // On managed thread 7 the output reads like [time][Thread: 7] text, because the {1,2}
            // item right-aligns the id in a field two characters wide.
            return string.Format("[{0}][Thread:{1,2}] {2}", DateTime.Now, GetThreadNumber(), string.Format(format, args));
        }

        private static int GetThreadNumber(){return Thread.CurrentThread.ManagedThreadId;}
        private static string ComposeStackTrace()
        {
            StackTrace trace = new StackTrace(true);
            StringBuilder result = new StringBuilder();
            // Frame 0 is this method itself, and stopping at FrameCount - 1 leaves out the
            // outermost frame.
            for (int i = 0; i < trace.FrameCount - 1; ++ i)
            {
                string method = trace.GetFrame(i).GetMethod().Name;
                string cls = trace.GetFrame(i).GetMethod().DeclaringType.FullName;
                result.AppendLine(string.Format("  Frame({0}):{1}::{2}", i, cls, method));
            }
            return result.ToString();
        }
    }
}
