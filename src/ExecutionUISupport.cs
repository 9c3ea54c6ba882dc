/*
 * Provides remote control for measurement runs: starting a single run either as an overlapped
 * command or as a blocking query, aborting, and reading or writing the bench's target tag and the
 * console's repeat count. Starting a run first checks for a ready workspace, a working setup and
 * no other running test. It then posts the kick command, waits for the console to report busy, and
 * waits until it is idle again. Once idle, any runtime exception the console holds is published to
 * all sessions. Setters require an idle console, while queries need only a ready workspace.
 */
using System;
using System.Linq;
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using InstrumentException = Agilent.Cdf.Api.InstrumentException;
using Agilent.B1500.Test.Bench.ServiceInterface;
using ListValue = Agilent.Cdf.Api.UI.ListValue;
using Exception = System.Exception;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.B1500.RemoteControl
{
    public class ExecutionUISupport : BenchUISupportBase
    {
        public enum ConsoleStates { SINGLE, STOP }

        public readonly CommandUIAction SingleMeasurementCommand;
        public readonly QueryUIAction SingleMeasurementAndWaitCommand;
        public readonly IntDataElement OperationComplete;
        public readonly CommandUIAction AbortMeasurementCommand;
        public readonly StringDataElement Tag;
        public readonly CommandUIAction TagCommand;
        public readonly QueryUIAction TagQuery;
        public readonly IntDataElement Count;
        public readonly CommandUIAction CountCommand;
        public readonly QueryUIAction CountQuery;
        public readonly CommandUIAction ResetCountCommand;

        public ExecutionUISupport(IServiceEntry entry)
            : base(entry)
        {
            // Initialised to 1, the same value the blocking start returns on completion.
            this.OperationComplete = new IntDataElement(1);
            // The overlapped form signals its event once the run is kicked, so the caller can
            // continue while this handler keeps waiting for idle.
            this.SingleMeasurementCommand = new OverlappedOperationUIAction((OverlappedCommandHandler)this.StartSingleMeasurement, null, OverlappedOperationEventDataElement.Instance);
            this.SingleMeasurementAndWaitCommand = new QueryUIAction((IntegerQueryHandler)this.StartSingleMeasurementAndWait, this.OperationComplete);
            this.AbortMeasurementCommand = new CommandUIAction((InvokeHandler)this.AbortMeasurement, null, null);

            this.Tag = new StringDataElement("");
            this.TagCommand = new CommandUIAction((StringSetterHandler)this.SetTag, null, this.Tag);
            this.TagQuery = new QueryUIAction((StringQueryHandler)this.QueryTag, this.Tag);

            this.Count = new IntDataElement(0);
            this.CountCommand = new CommandUIAction((IntegerSetterHandler)this.SetCount, null, this.Count);
            this.CountQuery = new QueryUIAction((IntegerQueryHandler)this.QueryCount, this.Count);
            this.ResetCountCommand = new CommandUIAction((InvokeHandler)this.ResetCount, null, null);
        }

        void StartSingleMeasurement(OverlappedOperationEvent overlapped)
        {
            this.ExecuteServiceCall(delegate
            {
                // Checked inside the wrapper, so a null event is reported as an execution-error
                // instrument exception.
                if (overlapped == null)
                    throw new ArgumentNullException("OverlappedOperationEvent == null");

                try
                {
                    this.AssertWorkspaceReady();
                    this.AssertSetupReady();
                    this.AssertIdle();

                    this.Bench.PostUICommand(UIControlCommands.KickSingleMeasurement);
                    this.WaitForBusy(TimeSpan.FromSeconds(15));
                }
                finally
                {
                    // Set in finally so the waiting caller is released both after a successful
                    // kick and when a readiness check or the kick throws; on failure the exception
                    // propagates and the idle wait is skipped.
                    overlapped.Set();
                }

                // Waits in 300-second slices with no overall limit, so a run of any length is
                // followed to completion.
                do
                {
                } while (!this.WaitForIdle(TimeSpan.FromSeconds(300)));    // 300 sec.

                // Runs after idle, so the console's runtime exception reflects the finished run.
                this.PublishRuntimeError();

                return null;
            });
        }

        int StartSingleMeasurementAndWait()
        {
            return (int)this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertSetupReady();
                this.AssertIdle();

                this.Bench.PostUICommand(UIControlCommands.KickSingleMeasurement);
                // Waiting for busy first means the idle wait that follows starts after the run has
                // begun, provided the console reports busy within 15 seconds.
                this.WaitForBusy(TimeSpan.FromSeconds(15));

                do
                {
                } while (!this.WaitForIdle(TimeSpan.FromSeconds(300)));    // 300 sec.

                this.PublishRuntimeError();

                return 1;
            });
        }

        void AbortMeasurement()
        {
            this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();
                // Abort needs only a ready workspace, not an idle console, so it can be posted
                // while a run is in progress.
                this.Bench.PostUICommand(UIControlCommands.AbortSingleMeasurement);
                return null;
            });
        }

        void SetTag(string device_id)
        {
            this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertIdle();

                this.Bench.TargetTag = device_id;

                return null;
            });
        }

        string QueryTag()
        {
            return (string)this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();

                return this.Bench.TargetTag;
            });
        }

        private void SetCount(int count)
        {
            this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertIdle();

                // Negative counts are clamped: -3 is stored as 0, while 7 stays 7.
                this.Bench.Console.Iteration.Count = count < 0 ? 0 : count;

                return null;
            });
        }

        private int QueryCount()
        {
            return (int)this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();

                return this.Bench.Console.Iteration.Count;
            });
        }

        private void ResetCount()
        {
            // Goes through SetCount, so a reset is subject to the same workspace and idle checks.
            this.SetCount(0);
        }
    }
}
