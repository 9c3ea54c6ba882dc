// Stand-in for the host application that loads this plug-in and for its instrument: the service
// interfaces that src/ calls, with only the members it calls. ServiceEntry
// implements them in memory from a data file such as bench.xml.
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Workspace.ServiceInterface;

namespace Agilent.B1500.Session.ServiceInterface
{
    public interface IServiceEntry
    {
        IWorkspaceServiceProvider WorkspaceServiceProvider { get; }
        ITestBenchServiceProvider TestBenchServiceProvider { get; }
        IConfigurationServiceProvider ConfigurationServiceProvider { get; }
    }
}

namespace Agilent.B1500.Workspace.ServiceInterface
{
    public interface IWorkspaceServiceProvider
    {
        IWorkspaceManagement WorkspaceManagement { get; }
    }

    public interface IWorkspaceManagement
    {
        WorkspaceInfo[] GetOwnerWorkspaceCatalog();
        WorkspaceInfo[] GetSharedWorkspaceCatalog();
        WorkspaceInfo CurrentWorkspace { get; }
        void OpenWorkspace(string moduleId);
        EventWaitHandle DisplayWorkspaceRequested { get; }
        EventWaitHandle DestroyWorkspaceRequested { get; }
        WaitHandle WorkspaceReady { get; }
    }

    public class WorkspaceInfo
    {
        public WorkspaceInfo(string name, string moduleId)
        {
            Name = name;
            ModuleId = moduleId;
        }

        public string Name { get; }
        public string ModuleId { get; }
    }
}

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    public interface ITestBenchServiceProvider
    {
        ITestBench TestBench { get; }
    }

    public enum UIControlCommands
    {
        Lock,
        Unlock,
        KickSingleMeasurement,
        AbortSingleMeasurement,
    }

    public interface ITestBench
    {
        IConsole Console { get; }
        IOnhandSetupListSet OnhandSetups { get; }
        ITestSetupFixtureSet Fixtures { get; }
        ITestRecordHeap Records { get; }
        string TargetTag { get; set; }
        void PostUICommand(UIControlCommands command);
        void Recall(ITestSetup setup);
    }

    public interface IConsole
    {
        Exception RuntimeException { get; }
        IIteration Iteration { get; }
    }

    public interface IIteration
    {
        int Count { get; set; }
    }

    /// <summary>
    /// The console's named events: idle is set while no measurement runs, busy while one does.
    /// </summary>
    public static class StaConsoleStatusEvents
    {
        public const EventResetMode EventMode = EventResetMode.ManualReset;
        public const string IdlingEventName = "StaConsoleIdling";
        public const string BusyEventName = "StaConsoleBusy";
    }

    public interface ITestSetupFixture
    {
        ITestSetup Setup { get; }
    }

    public interface IApplicationTestFixture : ITestSetupFixture
    {
        IApplicationTestCatalog Catalog { get; }
        void SetUp(IApplicationTestDescriptor descriptor);
    }

    public interface ITestSetupFixtureSet
    {
        ITestSetupFixture Working { get; set; }
        ITestSetupFixture PrimitiveTest { get; }
        IApplicationTestFixture ApplicationTest { get; }
        ITestSetupFixture TracerTest { get; }
        AutoResetEvent WorkingTestSetupChangeAsserter { get; }
        AutoResetEvent WorkingTestSetupChangeSyncer { get; }
        AutoResetEvent ParameterChangeAsserter { get; }
        AutoResetEvent ParameterChangeSyncer { get; }
        void ImportWorkingTestSetup(PackageTransporter transporter);
    }
}

namespace Agilent.B1500.Test.Methods.ServiceInterface
{
    public interface ITestSetup
    {
        ITestSetupProfile Profile { get; }
    }

    public interface ITestSetupProfile
    {
        string Name { get; }
    }

    public interface IParameterSet
    {
        int Count { get; }
        IParameter this[int index] { get; }
    }

    public interface IParameter
    {
        string Name { get; }
    }

    public interface INumericParameter : IParameter
    {
        QualifiedDouble Value { get; set; }
    }

    public interface IResourceParameter : IParameter
    {
        IResourceDescriptor Value { get; set; }
        IResourceDescriptorSet Values { get; }
    }

    public interface IStringParameter : IParameter
    {
        string Value { get; set; }
    }

    public interface IVectorParameter : IParameter { }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface
{
    public interface IPrimitiveTestSetupProfile : ITestSetupProfile
    {
        new string Name { get; set; }
    }
}

namespace Agilent.B1500.Test.Methods.TracerTest.ServiceInterface
{
    public interface ITracerTestSetupProfile : ITestSetupProfile
    {
        new string Name { get; set; }
    }
}

namespace Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface
{
    public interface IApplicationTestSetupProfile : ITestSetupProfile
    {
        new string Name { get; set; }
    }

    public interface IApplicationTestSetup : ITestSetup
    {
        IParameterSet DutParameters { get; }
        IParameterSet TestParameters { get; }
    }

    public interface IApplicationTestDescriptor
    {
        string Name { get; }
    }

    public interface IApplicationTestCatalog
    {
        IEnumerable<IApplicationTestDescriptor> Uncategorize();
    }
}

namespace Agilent.B1500.Test.Products.ServiceInterface
{
    public interface IOnhandSetupListSet
    {
        IEnumerable<IOnhandSetupList> Enumerate();
        IOnhandSetupList EffectiveList { get; set; }
        AutoResetEvent EffectiveListChangeAsserter { get; }
        AutoResetEvent EffectiveListChangeSyncer { get; }
    }

    public interface IOnhandSetupList
    {
        string Name { get; }
        ITestSetupSequence Sequence { get; }
    }

    public interface ITestSetupSequence
    {
        int Count { get; }
        ITestSetup this[int index] { get; }
    }

    public interface ITestRecord
    {
        bool Preserved { get; set; }
        bool IsSelectedManually { get; set; }
    }

    public interface ITestRecordFilter
    {
        ITestRecord[] Filter(ITestRecord[] records);
    }

    public interface ITestRecordHeap
    {
        int Count { get; }
        ITestRecord[] GetRange(int index, int count);
        void Modify(ITestRecord[] records);
        void DiscardToGrace();
        ITestRecordFilter RecallFilter();
        PackageTransporter Export(ITestRecord[] records);
        void Export(ITestRecord[] records, string path);
    }
}

namespace Agilent.B1500.Instrumentation.Configuration.ServiceInterface
{
    public interface IConfigurationServiceProvider
    {
        IConfiguration Configuration { get; }
    }

    public interface IConfiguration
    {
        IBus Bus { get; }
    }

    public interface IAgB1500AConfiguration : IConfiguration
    {
        ISmuZeroCancel SmuZeroCancel { get; }
        IStandbyChannelControl StandbyChannelControl { get; }
        IUnitDiagnosis UnitDiagnosis { get; }
    }

    public interface IAg415xConfiguration : IConfiguration
    {
        IStandbyChannelControl StandbyChannelControl { get; }
    }

    public interface IAgB2900AConfiguration : IConfiguration
    {
        IStandbyChannelControl StandbyChannelControl { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    public interface IBus
    {
        IGpibConfiguration Gpib { get; }
    }

    public interface IGpibConfiguration { }
}

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    public interface IResourceDescriptor : IDescriptor { }

    public interface IResourceDescriptorSet
    {
        int Count { get; }
        IResourceDescriptor this[int index] { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    public interface ISmuZeroCancel
    {
        bool Measuring { get; }
        ISmuZeroCancelItem[] GetAvailableItems();
        EventWaitHandle StateChanged { get; }
        void Measure();
        void ThrowRuntimeException();
    }

    public interface ISmuZeroCancelItem
    {
        bool Subjected { get; set; }
        bool Applied { get; }
        IDescriptor Target { get; }
        Descriptor IntegTime { get; set; }
        void Apply();
        void Omit();
    }

    public enum StandbyStates
    {
        Off,
        On,
    }

    public interface IStandbyChannelControl
    {
        StandbyStates State { get; }
        void FixUpDefinition();
        void StandbyOn();
        void StandbyOff();
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface
{
    public interface IHrSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        QualifiedDouble Offset1nARange { get; }
        QualifiedDouble Offset100pARange { get; }
        QualifiedDouble Offset10pARange { get; }
    }

    public interface IAsHrSmuIOffsetCancelItem : IHrSmuIOffsetCancelItem
    {
        QualifiedDouble Offset1pARange { get; }
        bool Omitting1pARange { get; set; }
    }

    public interface IHpSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        QualifiedDouble Offset1nARange { get; }
    }

    public interface IMpSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        QualifiedDouble Offset1nARange { get; }
    }

    public interface IHvSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        QualifiedDouble Offset1nARange { get; }
    }

    public interface IHcSmuIOffsetCancelItem : ISmuZeroCancelItem { }

    /// <summary>
    /// Entry 0 is the mainframe, then the modules by slot.
    /// </summary>
    public interface IUnitDiagnosis
    {
        int Count { get; }
        IUnit this[int index] { get; }
    }

    public interface IUnit
    {
        string Model { get; }
        Slot Slot { get; }
    }

    public class Slot
    {
        public Slot(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
