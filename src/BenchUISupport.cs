/*
 * Top-level bench remote-control node. It owns a fixture-type setting plus one child support
 * object each for preset, application tests, loading, setup and execution, all built on the same
 * service entry. Setting the fixture type maps the chosen enum value to one of three bench
 * fixtures and makes it the working fixture, with the bench lock held. After the switch, the
 * working-setup change is signalled and the call blocks until it is acknowledged.
 */
using System;
using InstrumentException = Agilent.Cdf.Api.InstrumentException;
using ScpiAccessor = Agilent.Cdf.Api.UI.Scpi.ScpiAccessor;
using ListValue = Agilent.Cdf.Api.UI.ListValue;
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using Exception = System.Exception;
using UIAdapters = Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.B1500.Test.Bench.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Cdf.Api.UI;

    /// <summary>
    /// Common base for bench-related supports; it adds nothing to UISupportBase beyond passing the
    /// entry on.
    /// </summary>
    public abstract class BenchUISupportBase : UISupportBase
    {
        public BenchUISupportBase(IServiceEntry entry)
            : base(entry)
        {
        }
    }

    public class BenchUISupport : BenchUISupportBase
    {
        public enum FixtureTypes
        {
            /// <summary>
            /// The ScpiName strings give the command-language spelling of each value.
            /// </summary>
            [ScpiName("CLASsic")]
            Classic,
            [ScpiName("APPLication")]
            Application,
            [ScpiName("TRACer")]
            Tracer,
        }

        public readonly EnumDataElement FixtureType;
        public readonly UIAdapters.CommandUIAction FixtureTypeCommand;
        public readonly PresetUISupport Preset;
        public readonly ApplicationUISupport Application;
        public readonly LoadUISupport Load;
        public readonly SetupUISupport Setup;
        public readonly ExecutionUISupport Execution;

        public BenchUISupport(IServiceEntry entry)
            : base(entry)
        {
            // Classic is the element's initial value.
            this.FixtureType = new EnumDataElement(FixtureTypes.Classic);

            // The command hands the parsed enum value straight to SetFixtureType.
            this.FixtureTypeCommand = new UIAdapters.CommandUIAction(
                (Action<FixtureTypes>)this.SetFixtureType, null, this.FixtureType);

            this.Preset = new PresetUISupport(entry);
            this.Application = new ApplicationUISupport(entry);
            this.Load = new LoadUISupport(entry);
            this.Setup = new SetupUISupport(entry);
            this.Execution = new ExecutionUISupport(entry);
        }

        void SetFixtureType(FixtureTypes type)
        {
            this.ExecuteServiceCallWithLock(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertIdle();

                // A value outside the three named cases leaves the working fixture unchanged, but
                // the setup change below is still signalled.
                switch (type)
                {
                    case FixtureTypes.Classic:
                        this.Bench.Fixtures.Working = this.Bench.Fixtures.PrimitiveTest;
                        break;
                    case FixtureTypes.Application:
                        this.Bench.Fixtures.Working = this.Bench.Fixtures.ApplicationTest;
                        break;
                    case FixtureTypes.Tracer:
                        this.Bench.Fixtures.Working = this.Bench.Fixtures.TracerTest;
                        break;
                }
                this.SynchronizeEvent(Fixtures.WorkingTestSetupChangeAsserter, Fixtures.WorkingTestSetupChangeSyncer);
                return null;
            });
        }
    }
}
