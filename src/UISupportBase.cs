/*
 * Shared base for every remote-control support class. It stores the service entry and reaches the
 * workspace, bench, console, fixtures, configuration and instrument-specific services through it,
 * following the chain on each access. Handlers pass their work as a ServiceCall to
 * ExecuteServiceCall or ExecuteServiceCallWithLock, which log failures and turn any other
 * exception into an instrument exception. Guard methods check workspace readiness, a working setup
 * and an idle console, and throw instrument exceptions when a check fails. Console busy and idle
 * state is read through named wait handles, and SynchronizeEvent performs a signal-and-acknowledge
 * handshake with the working-setup listener.
 */
using System;
using System.Collections.Generic;
using InstrumentException = Agilent.Cdf.Api.InstrumentException;
using SessionId = Agilent.Cdf.Api.SessionId;
using ListValue = Agilent.Cdf.Api.UI.ListValue;
using ScpiStatusNumber = Agilent.Cdf.Api.ScpiStatusNumber;

using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using Exception = System.Exception;
using Agilent.B1500.Test.Bench.ServiceInterface;
using IWorkspaceManagement = Agilent.B1500.Workspace.ServiceInterface.IWorkspaceManagement;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.B1500.RemoteControl
{
    public abstract class UISupportBase
    {
        /// <summary>
        /// Every handler body has this shape; its return value becomes the result of the
        /// ExecuteServiceCall methods, and the void handlers shown return null.
        /// </summary>
        protected delegate object ServiceCall();
        protected delegate void InvokeHandler();
        protected delegate void OverlappedCommandHandler(OverlappedOperationEvent overlapped);
        protected delegate bool BooleanQueryHandler();
        protected delegate bool BooleanQueryHandlerWithInteger(int v);
        protected delegate bool BooleanQueryHandlerWithDouble(double v);
        protected delegate bool BooleanQueryHandlerWithString(string v);
        protected delegate int IntegerQueryHandler();
        protected delegate void IntegerSetterHandler(int value);
        protected delegate string StringQueryHandler();
        protected delegate ListValue ListValueQueryHandler();
        protected delegate ListValue ListValueQueryHandlerWithString(string value);
        protected delegate void BooleanSetterHandler(bool value);
        protected delegate void StringSetterHandler(string value);
        protected delegate void ListValueSetterHandler(Agilent.Cdf.Api.UI.ListValue block);

        /// <summary>
        /// Only the service entry is stored; every other service is looked up through it.
        /// </summary>
        private readonly IServiceEntry entry;

        protected UISupportBase(IServiceEntry entry)
        {
            this.entry = entry;
        }

        protected IServiceEntry Service
        {
            get { return this.entry; }
        }

        protected IWorkspaceManagement Workspace
        {
            get { return this.Service.WorkspaceServiceProvider.WorkspaceManagement; }
        }

        protected ITestBench Bench
        {
            get { return this.Service.TestBenchServiceProvider.TestBench; }
        }

        protected IConsole StaConsole
        {
            get { return this.Bench.Console; }
        }

        protected Agilent.B1500.Test.Products.ServiceInterface.IOnhandSetupListSet OnhandSetups
        {
            get { return this.Bench.OnhandSetups; }
        }

        protected ITestSetupFixtureSet Fixtures
        {
            get { return this.Bench.Fixtures; }
        }

        protected Agilent.B1500.Test.Products.ServiceInterface.ITestRecordHeap Records
        {
            get { return this.Bench.Records; }
        }

        protected Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IConfiguration Configuration
        {
            get { return this.Service.ConfigurationServiceProvider.Configuration; }
        }

        protected ISmuZeroCancel SmuZeroCancel
        {
            get
            {
                // Only a B1500A configuration yields zero cancel; 415x, B2900A and any other
                // configuration give null, which makes AssertIdle skip the zero-cancel check and
                // AssertSmuZeroCancelApplicable throw.
                if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration)
                {
                    return (this.Configuration as Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration).SmuZeroCancel;
                }
                else if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAg415xConfiguration)
                {
                    return null;
                }
                else if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration)
                {
                    return null;
                }
                return null;
            }
        }

        protected IStandbyChannelControl StandbyChannel
        {
            get
            {
                // Each of the three configuration kinds provides its own standby control; any
                // other configuration gives null.
                if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration)
                {
                    return (this.Configuration as Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration).StandbyChannelControl;
                }
                else if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAg415xConfiguration)
                {
                    return (this.Configuration as Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAg415xConfiguration).StandbyChannelControl;
                }
                else if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration)
                {
                    return (this.Configuration as Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration).StandbyChannelControl;
                }
                return null;
            }
        }

        protected Agilent.B1500.Instrumentation.Bus.ServiceInterface.IGpibConfiguration Gpib
        {
            get { return this.Configuration.Bus.Gpib; }
        }

        protected object ExecuteServiceCall(ServiceCall method)
        {
            return this.Invoke(method);
        }

        protected object ExecuteServiceCallWithLock(ServiceCall method)
        {
            // Lock is posted before the body and Unlock in finally, so the bench is unlocked even
            // when the body or a guard throws.
            this.Bench.PostUICommand(UIControlCommands.Lock);
            try
            {
                return this.Invoke(method);
            }
            finally
            {
                this.Bench.PostUICommand(UIControlCommands.Unlock);
            }
        }

        private object Invoke(ServiceCall method)
        {
            try
            {
                return method.Invoke();
            }
            catch (InstrumentException ex)
            {
                // Instrument exceptions are logged and rethrown as they are, keeping their own
                // error.
                RemoteTracer.Error("InstrumentException was caught.\n" + ex);

                throw ex;
            }
            catch (Exception ex)
            {
                RemoteTracer.Error("Exception was caught.\n" + ex);

                // Any other exception is logged and converted, so callers of the wrappers only see
                // instrument exceptions.
                throw CreateInstrumentException(ex);
            }
        }

        protected void AssertWorkspaceReady()
        {
            // A zero timeout makes this a non-blocking check of the workspace-ready handle.
            if (this.Workspace.WorkspaceReady.WaitOne(TimeSpan.Zero, true))
                return;

            throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.WorkspaceNotReady);
        }

        protected void AssertSetupReady()
        {
            // Only the working fixture's setup is checked, and a null setup is refused.
            ITestSetup setup = this.Fixtures.Working.Setup;

            if (setup == null)
            {
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.SetupNotReady);
            }
        }

        protected void AssertIdle()
        {
            // Zero timeout: a console that is busy right now is refused at once rather than waited
            // for.
            if (!this.WaitForIdle(TimeSpan.Zero))
            {
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.OtherTestRunning);
            }

            // A running zero-cancel measurement also counts as busy, but only on configurations
            // that provide zero cancel.
            if (this.SmuZeroCancel != null)
            {
                if (this.SmuZeroCancel.Measuring)
                {
                    throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.SmuZeroCancelRunning);
                }
            }
        }

        protected void AssertSmuZeroCancelApplicable()
        {
            if (this.SmuZeroCancel == null)
            {
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.SmuZeroCancelNotSupported);
            }
        }

        /// <summary>
        /// Opens the console's named idle event, or creates it signalled if no event of that name
        /// exists yet.
        /// </summary>
        protected bool WaitForIdle(TimeSpan span)
        {
            bool created;
            using (System.Threading.EventWaitHandle idle = new System.Threading.EventWaitHandle(
                true,
                StaConsoleStatusEvents.EventMode,
                StaConsoleStatusEvents.IdlingEventName,
                out created))
            {
                // If no handle with that name existed before this call, the state counts as idle
                // and true is returned without waiting; otherwise the result is whether the event
                // is signalled within span, so TimeSpan.Zero polls once.
                if (!created)
                    return idle.WaitOne(span, true);
            }
            // The handle is already disposed here; this return is reached only on the created
            // path.
            return true;
        }

        /// <summary>
        /// Same open-or-create pattern as WaitForIdle, applied to the busy event; a missing event
        /// also counts as success.
        /// </summary>
        protected bool WaitForBusy(TimeSpan span)
        {
            bool created;
            using (System.Threading.EventWaitHandle busy = new System.Threading.EventWaitHandle(
                true,
                StaConsoleStatusEvents.EventMode,
                StaConsoleStatusEvents.BusyEventName,
                out created))
            {
                if (!created)
                    return busy.WaitOne(span, true);
            }
            return true;
        }

        protected bool SynchronizeEvent(System.Threading.AutoResetEvent asserter, System.Threading.AutoResetEvent syncer)
        {
            // Resetting syncer before setting asserter keeps a stale acknowledgement from
            // satisfying the wait; the wait has no timeout, so the call blocks until the other
            // side sets syncer.
            syncer.Reset();
            asserter.Set();
            return syncer.WaitOne();
        }

        /// <summary>
        /// Static, so shared by all support objects: it remembers the last published console
        /// exception so that each exception object is published only once.
        /// </summary>
        private static Exception notifiedException = null;

        protected void PublishRuntimeError()
        {
            Exception ex = this.StaConsole.RuntimeException;
            if (ex == null)
                return;
            // The comparison is by identity, not equality, so a new exception object with the same
            // message is still published.
            if (object.ReferenceEquals(ex, notifiedException))
                return;
            notifiedException = ex;
            // The converted exception goes to all sessions before the message is traced.
            SessionId.PublishEverywhere(CreateInstrumentException(ex));
            RemoteTracer.Inform("PublishRuntimeError:{0}", ex.Message);
        }

        private static InstrumentException CreateInstrumentException(Exception ex)
        {
            if (ex is Agilent.B1500.Nls.NlsException)
            {
                Agilent.B1500.Nls.NlsException nlse = ex as Agilent.B1500.Nls.NlsException;

                // NLS messages keep their id, and the English text is flattened to one line; for
                // example, "Bad\r\nvalue\t" becomes "Bad value".
                return new InstrumentException(CustomMessageResources.StaError, CustomMessageResources.NlsExceptionMessage, nlse.NlsMessage.Id, nlse.NlsMessage.EnglishValue.Replace("\r", "").Replace("\n", " ").Replace("\t", "").Trim());
            }
            else
            {
                // Every other exception becomes a generic SCPI execution error wrapping the
                // original.
                return new InstrumentException(ScpiStatusNumber.ExecutionError, ex);
            }
        }

        protected List<string> UnitConfiguration
        {
            get
            {
                // Only a B1500A configuration supplies unit diagnosis; otherwise the result is the
                // single entry "Unknown".
                var diagnosis = default(Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface.IUnitDiagnosis);

                if (this.Configuration is Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration)
                {
                    diagnosis = (this.Configuration as Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB1500AConfiguration).UnitDiagnosis;
                }

                var ret = new List<string>();

                if (diagnosis != null)
                {
                    // The model of diagnosis entry 0 always comes first, followed by one item per
                    // slot from 1 to 10.
                    ret.Add(diagnosis[0].Model);

                    int d = 1;
                    // d walks the diagnosis entries alongside slots 1 to 10, adding an entry's
                    // model where its slot matches and "0" before it. For example, with entries at
                    // slots 2 and 5 the result is model0, "0", the slot-2 model, "0", "0", the
                    // slot-5 model, then five "0" items, 11 in all.
                    for (int i = 1; i <= 10; i++)
                    {
                        if (d < diagnosis.Count)
                        {
                            if (i < diagnosis[d].Slot.Number)
                            {
                                ret.Add("0");
                            }
                            else if (i == diagnosis[d].Slot.Number)
                            {
                                ret.Add(diagnosis[d++].Model);
                            }
                        }
                        else
                        {
                            // Once every diagnosis entry has been used, each remaining slot gets
                            // "0".
                            ret.Add("0");
                        }
                    }
                }
                else
                {
                    ret.Add("Unknown");
                }

                return ret;
            }
        }
    }
}
