// Stand-in for the host application that loads this plug-in: its test bench (console, fixtures,
// preset groups, application test definitions and test records), in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Session
{
    class Bench : ITestBench
    {
        readonly StaConsole console;
        readonly FixtureSet fixtures;

        internal Bench(XElement data, Configuration configuration)
        {
            fixtures = new FixtureSet(data.Elements("Application").Select(a => new Definition(a)).ToArray());
            Records = new RecordHeap();
            console = new StaConsole(this, configuration);
            OnhandSetups = new Presets(data.Elements("Preset"));
            TargetTag = "";
        }

        public IConsole Console { get { return console; } }
        public IOnhandSetupListSet OnhandSetups { get; }
        public ITestSetupFixtureSet Fixtures { get { return fixtures; } }
        public ITestRecordHeap Records { get; }
        public string TargetTag { get; set; }

        /// <summary>
        /// Lock and Unlock are accepted and change nothing.
        /// </summary>
        public void PostUICommand(UIControlCommands command)
        {
            if (command == UIControlCommands.KickSingleMeasurement)
                console.Kick((Setup)fixtures.Working.Setup);
            else if (command == UIControlCommands.AbortSingleMeasurement)
                console.Abort();
        }

        public void Recall(ITestSetup setup)
        {
            fixtures.Put(Setup.Create(new XElement(((Setup)setup).Element)));
        }
    }

    /// <summary>
    /// Runs single measurements; the named idle and busy events tell whether one runs.
    /// </summary>
    class StaConsole : IConsole, IIteration
    {
        readonly Bench bench;
        readonly Configuration configuration;
        readonly EventWaitHandle idle = new EventWaitHandle(true, StaConsoleStatusEvents.EventMode, StaConsoleStatusEvents.IdlingEventName);
        readonly EventWaitHandle busy = new EventWaitHandle(false, StaConsoleStatusEvents.EventMode, StaConsoleStatusEvents.BusyEventName);
        volatile bool aborted;

        internal StaConsole(Bench bench, Configuration configuration)
        {
            this.bench = bench;
            this.configuration = configuration;
        }

        public Exception RuntimeException { get; private set; }
        public IIteration Iteration { get { return this; } }
        public int Count { get; set; }

        /// <summary>
        /// Marks busy, then measures the setup on a thread for a short while. A resource that
        /// names an SMU the mainframe lacks fails the measurement; else a preserved record of
        /// the setup, tag and count becomes the newest, and the count advances.
        /// </summary>
        internal void Kick(Setup setup)
        {
            XElement measured = new XElement(setup.Element);
            aborted = false;
            idle.Reset();
            busy.Set();
            Thread thread = new Thread(() =>
            {
                for (int i = 0; i < 10 && !aborted; i++)
                    Thread.Sleep(50);
                string missing = measured.Elements("Parameter")
                    .Where(p => (string)p.Attribute("Type") == "Resource")
                    .Select(p => (string)p.Attribute("Value"))
                    .FirstOrDefault(smu => !configuration.Smus.Contains(smu));
                if (missing != null)
                    RuntimeException = new NlsException(new NlsMessage("Measurement.ResourceNotInstalled", missing, "is not installed."));
                else if (!aborted)
                {
                    measured.SetAttributeValue("Tag", bench.TargetTag);
                    measured.SetAttributeValue("Count", Count);
                    ((RecordHeap)bench.Records).Add(new TestRecord(measured));
                    Count++;
                }
                busy.Reset();
                idle.Set();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Abort()
        {
            aborted = true;
        }
    }

    class FixtureSet : ITestSetupFixtureSet
    {
        readonly Fixture primitive = new Fixture(null);
        readonly Fixture tracer = new Fixture(null);
        readonly Fixture application;

        internal FixtureSet(Definition[] definitions)
        {
            application = new Fixture(definitions);
            Working = primitive;
            HostThread.Answer(WorkingTestSetupChangeAsserter, () => WorkingTestSetupChangeSyncer.Set());
            HostThread.Answer(ParameterChangeAsserter, () => ParameterChangeSyncer.Set());
        }

        public ITestSetupFixture Working { get; set; }
        public ITestSetupFixture PrimitiveTest { get { return primitive; } }
        public IApplicationTestFixture ApplicationTest { get { return application; } }
        public ITestSetupFixture TracerTest { get { return tracer; } }
        public AutoResetEvent WorkingTestSetupChangeAsserter { get; } = new AutoResetEvent(false);
        public AutoResetEvent WorkingTestSetupChangeSyncer { get; } = new AutoResetEvent(false);
        public AutoResetEvent ParameterChangeAsserter { get; } = new AutoResetEvent(false);
        public AutoResetEvent ParameterChangeSyncer { get; } = new AutoResetEvent(false);

        /// <summary>
        /// Content that is not a setup of the plain form throws the host's NlsException.
        /// </summary>
        public void ImportWorkingTestSetup(PackageTransporter transporter)
        {
            Setup setup;
            try
            {
                setup = Setup.Create(XElement.Load(transporter.Content));
            }
            catch (Exception ex)
            {
                throw new NlsException(new NlsMessage("Setup.ImportFailed", ex.Message));
            }
            Put(setup);
        }

        /// <summary>
        /// The setup goes into the fixture of its kind, which becomes the working one.
        /// </summary>
        internal void Put(Setup setup)
        {
            Fixture fixture = setup is ApplicationSetup ? application : Setup.Kind(setup.Element) == "Tracer" ? tracer : primitive;
            fixture.Setup = setup;
            Working = fixture;
        }
    }

    class Fixture : IApplicationTestFixture, IApplicationTestCatalog
    {
        readonly Definition[] definitions;

        internal Fixture(Definition[] definitions)
        {
            this.definitions = definitions;
        }

        public ITestSetup Setup { get; set; }
        public IApplicationTestCatalog Catalog { get { return this; } }

        public IEnumerable<IApplicationTestDescriptor> Uncategorize()
        {
            return definitions;
        }

        /// <summary>
        /// Makes an application setup from the definition.
        /// </summary>
        public void SetUp(IApplicationTestDescriptor descriptor)
        {
            XElement element = new XElement(((Definition)descriptor).Element);
            element.Name = "Setup";
            element.SetAttributeValue("Kind", "Application");
            Setup = Session.Setup.Create(element);
        }
    }

    class Definition : IApplicationTestDescriptor
    {
        internal readonly XElement Element;

        internal Definition(XElement element)
        {
            Element = element;
        }

        public string Name { get { return (string)Element.Attribute("Name"); } }
    }

    /// <summary>
    /// The preset groups; the first is the effective one at start.
    /// </summary>
    class Presets : IOnhandSetupListSet
    {
        readonly Preset[] presets;

        internal Presets(IEnumerable<XElement> presets)
        {
            this.presets = presets.Select(p => new Preset(p)).ToArray();
            EffectiveList = this.presets.FirstOrDefault();
            HostThread.Answer(EffectiveListChangeAsserter, () => EffectiveListChangeSyncer.Set());
        }

        public IEnumerable<IOnhandSetupList> Enumerate() { return presets; }
        public IOnhandSetupList EffectiveList { get; set; }
        public AutoResetEvent EffectiveListChangeAsserter { get; } = new AutoResetEvent(false);
        public AutoResetEvent EffectiveListChangeSyncer { get; } = new AutoResetEvent(false);
    }

    class Preset : IOnhandSetupList, ITestSetupSequence
    {
        readonly Setup[] setups;

        internal Preset(XElement preset)
        {
            Name = (string)preset.Attribute("Name");
            setups = preset.Elements("Setup").Select(Setup.Create).ToArray();
        }

        public string Name { get; }
        public ITestSetupSequence Sequence { get { return this; } }
        public int Count { get { return setups.Length; } }
        public ITestSetup this[int index] { get { return setups[index]; } }
    }

    /// <summary>
    /// A measured setup with its Tag and Count attributes.
    /// </summary>
    class TestRecord : ITestRecord
    {
        internal readonly XElement Element;

        internal TestRecord(XElement element)
        {
            Element = element;
            Preserved = true;
        }

        public bool Preserved { get; set; }
        public bool IsSelectedManually { get; set; }
    }

    /// <summary>
    /// The records, newest at index 0.
    /// </summary>
    class RecordHeap : ITestRecordHeap, ITestRecordFilter
    {
        readonly List<ITestRecord> records = new List<ITestRecord>();

        internal void Add(TestRecord record)
        {
            lock (records) records.Insert(0, record);
        }

        public int Count { get { return records.Count; } }

        public ITestRecord[] GetRange(int index, int count)
        {
            lock (records) return records.GetRange(index, count).ToArray();
        }

        /// <summary>
        /// The records are held by reference, so their flags are stored already.
        /// </summary>
        public void Modify(ITestRecord[] changed) { }

        /// <summary>
        /// Drops the records that are no longer preserved.
        /// </summary>
        public void DiscardToGrace()
        {
            lock (records) records.RemoveAll(r => !r.Preserved);
        }

        public ITestRecordFilter RecallFilter() { return this; }

        public ITestRecord[] Filter(ITestRecord[] all)
        {
            return all.Where(r => r.Preserved).ToArray();
        }

        public PackageTransporter Export(ITestRecord[] records)
        {
            XElement package = new XElement("Records", records.Select(r => ((TestRecord)r).Element));
            return new PackageTransporter(new MemoryStream(Encoding.UTF8.GetBytes(package.ToString())));
        }

        /// <summary>
        /// Writes path + ".csv": a header line, then a line a record.
        /// </summary>
        public void Export(ITestRecord[] records, string path)
        {
            File.WriteAllLines(path + ".csv", new[] { "Setup,Kind,Tag,Count,Parameters" }.Concat(
                records.Select(r => ((TestRecord)r).Element).Select(e => string.Join(",",
                    (string)e.Attribute("Name"), (string)e.Attribute("Kind"), (string)e.Attribute("Tag"), (string)e.Attribute("Count"),
                    string.Join(" ", e.Elements("Parameter").Select(p => (string)p.Attribute("Name") + "=" + (string)p.Attribute("Value")))))));
        }
    }
}

namespace Agilent.B1500.Test.Products.ServiceInterface
{
    /// <summary>
    /// Gathers the records that belong with given ones.
    /// </summary>
    public class TestRecordBundler
    {
        public enum Scopes
        {
            SubSiteSub1CondGroup,
        }

        readonly ITestRecord[] all;

        public TestRecordBundler(ITestRecord[] all)
        {
            this.all = all;
        }

        /// <summary>
        /// The records of all that share setup name and tag with one of the given ones.
        /// </summary>
        public ITestRecord[] Bundle(ITestRecord[] records, Scopes scope)
        {
            Func<ITestRecord, string> key = r => (string)((Session.TestRecord)r).Element.Attribute("Name") + "\n" + (string)((Session.TestRecord)r).Element.Attribute("Tag");
            HashSet<string> wanted = new HashSet<string>(records.Select(key));
            return all.Where(r => wanted.Contains(key(r))).ToArray();
        }
    }
}
