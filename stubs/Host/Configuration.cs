// Stand-in for the instrument as the host application configures it: the mainframe and its
// modules from the data file, with SMU zero cancel, the standby channel and unit diagnosis.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Session
{
    /// <summary>
    /// &lt;Mainframe Model="..."&gt; with &lt;Module Slot="1" Model="..." Smu="SMU1"
    /// Kind="AsHr|Hr|Hp|Mp|Hc|Hv" Offsets="a,b,c" /&gt; children; Offsets are what the zero
    /// cancel measurement finds, as many as the kind has ranges.
    /// </summary>
    class Configuration : IAgB1500AConfiguration, IUnitDiagnosis
    {
        readonly Unit[] units;

        internal Configuration(XElement mainframe)
        {
            XElement[] modules = mainframe.Elements("Module").OrderBy(m => (int)m.Attribute("Slot")).ToArray();
            units = new[] { new Unit((string)mainframe.Attribute("Model"), 0) }
                .Concat(modules.Select(m => new Unit((string)m.Attribute("Model"), (int)m.Attribute("Slot")))).ToArray();
            SmuItem[] items = modules.Where(m => m.Attribute("Smu") != null).Select(SmuItem.Create).ToArray();
            Smus = items.Select(i => i.Target.Name).ToArray();
            SmuZeroCancel = new SmuZeroCancel(items);
            StandbyChannelControl = new StandbyChannel();
        }

        internal string[] Smus { get; }

        public IBus Bus { get { return null; } }
        public ISmuZeroCancel SmuZeroCancel { get; }
        public IStandbyChannelControl StandbyChannelControl { get; }
        public IUnitDiagnosis UnitDiagnosis { get { return this; } }

        public int Count { get { return units.Length; } }
        public IUnit this[int index] { get { return units[index]; } }
    }

    class Unit : IUnit
    {
        internal Unit(string model, int slot)
        {
            Model = model;
            Slot = new Slot(slot);
        }

        public string Model { get; }
        public Slot Slot { get; }
    }

    class SmuZeroCancel : ISmuZeroCancel
    {
        readonly SmuItem[] items;

        internal SmuZeroCancel(SmuItem[] items)
        {
            this.items = items;
        }

        public bool Measuring { get; private set; }
        public EventWaitHandle StateChanged { get; } = new AutoResetEvent(false);

        public ISmuZeroCancelItem[] GetAvailableItems()
        {
            return items.ToArray<ISmuZeroCancelItem>();
        }

        /// <summary>
        /// Measuring is set until a thread has filled each item's offsets.
        /// </summary>
        public void Measure()
        {
            Measuring = true;
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(300);
                foreach (SmuItem item in items)
                    item.Measure();
                Measuring = false;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The stand-in's measurement does not fail, so there is nothing to throw.
        /// </summary>
        public void ThrowRuntimeException() { }
    }

    /// <summary>
    /// The zero cancel item of one SMU; its kind decides which offset ranges it has.
    /// </summary>
    class SmuItem : ISmuZeroCancelItem
    {
        readonly double[] found;
        double[] offsets;

        SmuItem(XElement module)
        {
            Target = new Descriptor((string)module.Attribute("Smu"));
            found = ((string)module.Attribute("Offsets") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToArray();
            offsets = new double[found.Length];
            IntegTime = new Descriptor("1 PLC");
        }

        internal static SmuItem Create(XElement module)
        {
            switch ((string)module.Attribute("Kind"))
            {
                case "AsHr": return new AsHrItem(module);
                case "Hr": return new HrItem(module);
                case "Hp": return new HpItem(module);
                case "Mp": return new MpItem(module);
                case "Hc": return new HcItem(module);
                case "Hv": return new HvItem(module);
            }
            throw new InvalidDataException("Unknown SMU kind '" + (string)module.Attribute("Kind") + "'.");
        }

        public bool Subjected { get; set; }
        public bool Applied { get; private set; }
        public IDescriptor Target { get; }
        public Descriptor IntegTime { get; set; }
        public bool Omitting1pARange { get; set; }

        public QualifiedDouble Offset1nARange { get { return new QualifiedDouble(offsets[0]); } }
        public QualifiedDouble Offset100pARange { get { return new QualifiedDouble(offsets[1]); } }
        public QualifiedDouble Offset10pARange { get { return new QualifiedDouble(offsets[2]); } }
        public QualifiedDouble Offset1pARange { get { return new QualifiedDouble(offsets[3]); } }

        public void Apply() { Applied = true; }
        public void Omit() { Applied = false; }

        internal void Measure()
        {
            offsets = found;
        }

        class AsHrItem : SmuItem, IAsHrSmuIOffsetCancelItem { internal AsHrItem(XElement module) : base(module) { } }
        class HrItem : SmuItem, IHrSmuIOffsetCancelItem { internal HrItem(XElement module) : base(module) { } }
        class HpItem : SmuItem, IHpSmuIOffsetCancelItem { internal HpItem(XElement module) : base(module) { } }
        class MpItem : SmuItem, IMpSmuIOffsetCancelItem { internal MpItem(XElement module) : base(module) { } }
        class HcItem : SmuItem, IHcSmuIOffsetCancelItem { internal HcItem(XElement module) : base(module) { } }
        class HvItem : SmuItem, IHvSmuIOffsetCancelItem { internal HvItem(XElement module) : base(module) { } }
    }

    class StandbyChannel : IStandbyChannelControl
    {
        public StandbyStates State { get; private set; }

        public void FixUpDefinition() { }
        public void StandbyOn() { State = StandbyStates.On; }
        public void StandbyOff() { State = StandbyStates.Off; }
    }
}
