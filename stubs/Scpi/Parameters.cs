// Stand-in for the outside SCPI framework, which no registry serves: a
// small working replacement written from the calls in src/. This file: the parameter types, which
// parse a client's words into their data elements and format the elements' values as answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// One parameter as the client sent it: a word, a quoted string or a definite-length block.
    /// </summary>
    internal class Token
    {
        internal readonly string Text;
        internal readonly bool Quoted;
        internal readonly bool Block;

        internal Token(string text, bool quoted, bool block)
        {
            Text = text;
            Quoted = quoted;
            Block = block;
        }
    }

    public enum ListResponseFormat
    {
        QuotedAscii,
        Block,
    }

    public abstract class ScpiParameter
    {
        internal readonly IScpiSetting Element;

        protected ScpiParameter(IScpiSetting element)
        {
            Element = element;
        }

        /// <summary>
        /// Sets each parameter's element from the tokens: -109 when one is missing, -108 when
        /// tokens are left over.
        /// </summary>
        internal static void Bind(ScpiParameter[] parameters, IList<Token> tokens)
        {
            int index = 0;
            foreach (ScpiParameter parameter in parameters)
            {
                if (index == tokens.Count)
                    throw new InstrumentException(ScpiStatusNumber.MissingParameter, "");
                parameter.Bind(tokens, ref index);
            }
            if (index < tokens.Count)
                throw new InstrumentException(ScpiStatusNumber.ParameterNotAllowed, tokens[index].Text);
        }

        internal virtual void Bind(IList<Token> tokens, ref int index)
        {
            Element.Value = Parse(tokens[index++]);
        }

        internal abstract object Parse(Token token);

        internal abstract string Format(object value);

        internal string Format()
        {
            return Format(Element.Value);
        }

        /// <summary>
        /// The unquoted word of a token; a string or a block here is -104.
        /// </summary>
        internal static string Word(Token token)
        {
            if (token.Quoted || token.Block)
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, token.Text);
            return token.Text;
        }
    }

    /// <summary>
    /// A string quoted with ' or ", or a word taken as is; answered in double quotes.
    /// </summary>
    public class StringParameter : ScpiParameter
    {
        public StringParameter(StringDataElement element) : base(element) { }

        internal override object Parse(Token token)
        {
            if (token.Block)
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, "block");
            return token.Text;
        }

        internal override string Format(object value)
        {
            return "\"" + ((string)value).Replace("\"", "\"\"") + "\"";
        }
    }

    public class ScpiNumericParameter<T> : ScpiParameter
    {
        public ScpiNumericParameter(IScpiSetting element) : base(element) { }

        internal override object Parse(Token token)
        {
            double value;
            if (!double.TryParse(Word(token), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, token.Text);
            return Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        internal override string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A double, answered with the significant digits of its element's accuracy.
    /// </summary>
    public class ScpiNumericParameter : ScpiNumericParameter<double>
    {
        readonly int digits;

        public ScpiNumericParameter(DoubleDataElement element) : base(element)
        {
            digits = element.Accuracy.Digits;
        }

        internal override string Format(object value)
        {
            return ((double)value).ToString("G" + digits, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// ON, OFF, 1 or 0; answered 1 or 0.
    /// </summary>
    public class BoolParameter : ScpiParameter
    {
        public BoolParameter(BooleanDataElement element) : base(element) { }

        internal override object Parse(Token token)
        {
            switch (Word(token).ToUpperInvariant())
            {
                case "ON":
                case "1":
                    return true;
                case "OFF":
                case "0":
                    return false;
            }
            throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, token.Text);
        }

        internal override string Format(object value)
        {
            return (bool)value ? "1" : "0";
        }
    }

    /// <summary>
    /// An enum member by its ScpiName, short or long form, or by its own name; answered by the
    /// short form, else by the member name.
    /// </summary>
    public class EnumParameter : ScpiParameter
    {
        readonly Type type;

        public EnumParameter(EnumDataElement element) : base(element)
        {
            type = element.Value.GetType();
        }

        internal override object Parse(Token token)
        {
            string word = Word(token);
            foreach (FieldInfo member in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string name = ScpiName(member);
                if ((name != null && ScpiNode.Matches(name, word)) || string.Equals(word, member.Name, StringComparison.OrdinalIgnoreCase))
                    return member.GetValue(null);
            }
            throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, word);
        }

        internal override string Format(object value)
        {
            string name = ScpiName(type.GetField(value.ToString()));
            return name == null ? value.ToString() : ScpiNode.ShortForm(name);
        }

        static string ScpiName(FieldInfo member)
        {
            ScpiNameAttribute attribute = member.GetCustomAttribute<ScpiNameAttribute>();
            return attribute == null ? null : attribute.Name;
        }
    }

    /// <summary>
    /// A list: taken as one definite-length block or as ASCII items, answered as a block or as
    /// the formatted items joined with commas.
    /// </summary>
    public class ListParameter : ScpiParameter
    {
        public ListParameter(ListDataElement element) : base(element) { }

        public ScpiParameter InputParameter { get; set; }
        public ScpiParameter OutputParameter { get; set; }
        public ListResponseFormat OutputFormat { get; set; }
        public bool EmptyListResponseEnabled { get; set; }
        public bool EnableBlockInput { get; set; }
        public bool EnableAsciiListInput { get; set; }
        public Type BlockElementType { get; set; }

        /// <summary>
        /// ASCII items take every token that is left.
        /// </summary>
        internal override void Bind(IList<Token> tokens, ref int index)
        {
            if (tokens[index].Block && EnableBlockInput)
            {
                Element.Value = new ListValue(ScpiParser.Wire.GetBytes(tokens[index++].Text));
                return;
            }
            if (!EnableAsciiListInput || tokens[index].Block)
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, tokens[index].Text);
            Array items = Array.CreateInstance(InputParameter.Element.Value.GetType(), tokens.Count - index);
            for (int i = 0; i < items.Length; i++)
                items.SetValue(InputParameter.Parse(tokens[index++]), i);
            Element.Value = new ListValue(items);
        }

        internal override object Parse(Token token)
        {
            throw new NotSupportedException("A list is bound as a whole.");
        }

        /// <summary>
        /// An empty ASCII list answers the output parameter's own value as its one item, or an
        /// empty answer when EmptyListResponseEnabled.
        /// </summary>
        internal override string Format(object value)
        {
            Array items = ((ListValue)value).ToArray();
            if (OutputFormat == ListResponseFormat.Block)
            {
                string length = items.Length.ToString(CultureInfo.InvariantCulture);
                return "#" + length.Length + length + ScpiParser.Wire.GetString((byte[])items);
            }
            if (items.Length == 0)
                return EmptyListResponseEnabled ? "" : OutputParameter.Format();
            return string.Join(",", items.Cast<object>().Select(OutputParameter.Format));
        }
    }
}
