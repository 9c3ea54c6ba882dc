// Stand-in for the outside SCPI framework, which no registry serves: a small
// working replacement written from the calls in src/. This file: the data elements that hold the
// value of each setting, and the types they carry.
using System;
using System.Threading;

namespace Agilent.Cdf.Api.UI
{
    public interface IScpiSetting
    {
        object Value { get; set; }
    }

    /// <summary>
    /// Holds one value, set by a parsed parameter or by a handler's return.
    /// </summary>
    public abstract class DataElement : IScpiSetting
    {
        protected DataElement(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class StringDataElement : DataElement
    {
        public StringDataElement(string value) : base(value) { }
    }

    public class IntDataElement : DataElement
    {
        public IntDataElement(int value) : base(value) { }
    }

    public class BooleanDataElement : DataElement
    {
        public BooleanDataElement(bool value) : base(value) { }
    }

    public class EnumDataElement : DataElement
    {
        public EnumDataElement(Enum value) : base(value) { }
    }

    public class ListDataElement : DataElement
    {
        public ListDataElement(ListValue value) : base(value) { }
    }

    public class DoubleDataElement : DataElement
    {
        internal readonly Accuracy Accuracy;

        public DoubleDataElement(double value, Accuracy accuracy) : base(value)
        {
            Accuracy = accuracy;
        }
    }

    /// <summary>
    /// Stands for the overlapped operation event that an OverlappedOperationUIAction hands its
    /// handler.
    /// </summary>
    public class OverlappedOperationEventDataElement : DataElement
    {
        public static readonly OverlappedOperationEventDataElement Instance = new OverlappedOperationEventDataElement();

        OverlappedOperationEventDataElement() : base(null) { }
    }

    public class Accuracy
    {
        internal readonly int Digits;

        internal Accuracy(int digits)
        {
            Digits = digits;
        }
    }

    public static class AccuracyFactory
    {
        /// <summary>
        /// Numbers are answered with this many significant digits.
        /// </summary>
        public static Accuracy Relative(int digits)
        {
            return new Accuracy(digits);
        }
    }

    /// <summary>
    /// A typed array: string[], byte[] or double[].
    /// </summary>
    public class ListValue
    {
        readonly Array items;

        public ListValue(Array items)
        {
            this.items = items;
        }

        public Array ToArray()
        {
            return items;
        }
    }

    /// <summary>
    /// The SCPI mnemonic of an enum member: upper-case short form, then the rest of the long form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ScpiNameAttribute : Attribute
    {
        internal readonly string Name;

        public ScpiNameAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Set by an overlapped handler once the parser may go on with the next command.
    /// </summary>
    public class OverlappedOperationEvent
    {
        internal readonly ManualResetEvent Released = new ManualResetEvent(false);

        public void Set()
        {
            Released.Set();
        }
    }
}
