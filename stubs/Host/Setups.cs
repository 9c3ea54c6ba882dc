// Stand-in for the host application that loads this plug-in: test setups and their parameters,
// each a view of one XML element of the plain form that bench.xml and LOAD blocks share:
// <Setup Name="..." Kind="Classic|Application|Tracer"> with <Parameter Name="..."
// Type="Numeric|Resource|String|Vector" Value="..." [Values="a,b"] [Dut="true"] /> children.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Session
{
    class Setup : ITestSetup
    {
        internal readonly XElement Element;

        protected Setup(XElement element)
        {
            Element = element;
            DutParameters = new ParameterSet(element, true);
            TestParameters = new ParameterSet(element, false);
        }

        /// <summary>
        /// A setup of the element's kind; an unknown kind or parameter type is refused.
        /// </summary>
        internal static Setup Create(XElement element)
        {
            switch (Kind(element))
            {
                case "Classic": return new Setup(element) { Profile = new PrimitiveProfile(element) };
                case "Tracer": return new Setup(element) { Profile = new TracerProfile(element) };
                case "Application": return new ApplicationSetup(element);
            }
            throw new InvalidDataException("Unknown setup kind '" + Kind(element) + "'.");
        }

        internal static string Kind(XElement element)
        {
            return (string)element.Attribute("Kind");
        }

        public ITestSetupProfile Profile { get; protected set; }
        public IParameterSet DutParameters { get; }
        public IParameterSet TestParameters { get; }
    }

    class ApplicationSetup : Setup, IApplicationTestSetup
    {
        internal ApplicationSetup(XElement element) : base(element)
        {
            Profile = new ApplicationProfile(element);
        }
    }

    class Profile
    {
        readonly XElement element;

        internal Profile(XElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
            set { element.SetAttributeValue("Name", value); }
        }
    }

    class PrimitiveProfile : Profile, IPrimitiveTestSetupProfile
    {
        internal PrimitiveProfile(XElement element) : base(element) { }
    }

    class ApplicationProfile : Profile, IApplicationTestSetupProfile
    {
        internal ApplicationProfile(XElement element) : base(element) { }
    }

    class TracerProfile : Profile, ITracerTestSetupProfile
    {
        internal TracerProfile(XElement element) : base(element) { }
    }

    /// <summary>
    /// The DUT parameters (Dut="true") or the test parameters of a setup.
    /// </summary>
    class ParameterSet : IParameterSet
    {
        readonly Parameter[] parameters;

        internal ParameterSet(XElement setup, bool dut)
        {
            parameters = setup.Elements("Parameter")
                .Where(p => ((bool?)p.Attribute("Dut") ?? false) == dut)
                .Select(Parameter.Create).ToArray();
        }

        public int Count { get { return parameters.Length; } }
        public IParameter this[int index] { get { return parameters[index]; } }
    }

    class Parameter : IParameter
    {
        protected readonly XElement Element;

        protected Parameter(XElement element)
        {
            Element = element;
        }

        internal static Parameter Create(XElement element)
        {
            switch ((string)element.Attribute("Type"))
            {
                case "Numeric":
                    double.Parse((string)element.Attribute("Value"), CultureInfo.InvariantCulture);
                    return new NumericParameter(element);
                case "Resource": return new ResourceParameter(element);
                case "String": return new TextParameter(element);
                case "Vector": return new VectorParameter(element);
            }
            throw new InvalidDataException("Unknown parameter type '" + (string)element.Attribute("Type") + "'.");
        }

        public string Name { get { return (string)Element.Attribute("Name"); } }

        protected string Text
        {
            get { return (string)Element.Attribute("Value"); }
            set { Element.SetAttributeValue("Value", value); }
        }
    }

    class NumericParameter : Parameter, INumericParameter
    {
        internal NumericParameter(XElement element) : base(element) { }

        public QualifiedDouble Value
        {
            get { return new QualifiedDouble(double.Parse(Text, CultureInfo.InvariantCulture)); }
            set { Text = value.Value.ToString("R", CultureInfo.InvariantCulture); }
        }
    }

    class ResourceParameter : Parameter, IResourceParameter
    {
        internal ResourceParameter(XElement element) : base(element) { }

        public IResourceDescriptor Value
        {
            get { return new ResourceDescriptor(Text); }
            set { Text = value.Name; }
        }

        public IResourceDescriptorSet Values
        {
            get { return new ResourceDescriptorSet(((string)Element.Attribute("Values") ?? "").Split(',').Where(v => v.Length > 0).Select(v => new ResourceDescriptor(v)).ToArray()); }
        }
    }

    class TextParameter : Parameter, IStringParameter
    {
        internal TextParameter(XElement element) : base(element) { }

        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    class VectorParameter : Parameter, IVectorParameter
    {
        internal VectorParameter(XElement element) : base(element) { }
    }

    class ResourceDescriptor : Descriptor, IResourceDescriptor
    {
        internal ResourceDescriptor(string name) : base(name) { }
    }

    class ResourceDescriptorSet : IResourceDescriptorSet
    {
        readonly ResourceDescriptor[] descriptors;

        internal ResourceDescriptorSet(ResourceDescriptor[] descriptors)
        {
            this.descriptors = descriptors;
        }

        public int Count { get { return descriptors.Length; } }
        public IResourceDescriptor this[int index] { get { return descriptors[index]; } }
    }
}
