// Stand-in for the outside SCPI framework, which no registry serves: a
// small working replacement written from the calls in src/. This file: the command tree.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Taken by the tree; nothing here reads its two switches.
    /// </summary>
    public class ScpiStatusSystem
    {
        public ScpiStatusSystem(bool first, bool second) { }
    }

    /// <summary>
    /// The three values that *IDN? answers.
    /// </summary>
    public class InstrumentIdentification
    {
        readonly string answer;

        public InstrumentIdentification(string product, string host, string version)
        {
            answer = product + "," + host + "," + version;
        }

        public override string ToString()
        {
            return answer;
        }
    }

    /// <summary>
    /// Named only by an alias in src/.
    /// </summary>
    public static class ScpiAccessor { }

    public class ScpiTree
    {
        internal readonly ScpiNode Root = new ScpiNode("", null, null);
        internal readonly InstrumentIdentification Identification;

        public ScpiTree(ScpiStatusSystem status, InstrumentIdentification identification)
        {
            Identification = identification;
        }

        public ScpiNode AddNodeToRoot(string name)
        {
            return Root.AddChild(name);
        }
    }

    /// <summary>
    /// A mnemonic such as "WORKspace" or "[SELected]" (optional), with its command and query.
    /// </summary>
    public class ScpiNode
    {
        readonly List<ScpiNode> children = new List<ScpiNode>();
        readonly string name;
        readonly bool optional;
        internal readonly ScpiCommand Command;
        internal readonly ScpiQuery Query;

        public ScpiNode(string name, ScpiCommand command, ScpiQuery query)
        {
            this.optional = name.StartsWith("[");
            this.name = name.Trim('[', ']');
            Command = command;
            Query = query;
        }

        public ScpiNode AddChild(ScpiNode child)
        {
            children.Add(child);
            return child;
        }

        public ScpiNode AddChild(string name)
        {
            return AddChild(new ScpiNode(name, null, null));
        }

        public ScpiNode AddChild(string name, ScpiCommand command, ScpiQuery query)
        {
            return AddChild(new ScpiNode(name, command, query));
        }

        /// <summary>
        /// A setting node: the command sets the parameter, the query answers it.
        /// </summary>
        public ScpiNode AddChild(string name, ScpiParameter parameter)
        {
            ScpiParameter[] parameters = new ScpiParameter[] { parameter };
            return AddChild(name, new ScpiCommand(parameters, null), new ScpiQuery(null, null, parameters));
        }

        /// <summary>
        /// True when the word is the short form (the upper-case part) or the long form, any case.
        /// </summary>
        internal static bool Matches(string mnemonic, string word)
        {
            return string.Equals(word, ShortForm(mnemonic), StringComparison.OrdinalIgnoreCase)
                || string.Equals(word, mnemonic, StringComparison.OrdinalIgnoreCase);
        }

        internal static string ShortForm(string mnemonic)
        {
            return new string(mnemonic.TakeWhile(c => !char.IsLower(c)).ToArray());
        }

        /// <summary>
        /// The node below this one that the path from index on names and that has the wanted
        /// command or query; optional nodes may be left out of the path.
        /// </summary>
        internal ScpiNode Find(string[] path, int index, bool query)
        {
            if (index == path.Length && (query ? (object)Query : Command) != null)
                return this;
            foreach (ScpiNode child in children)
            {
                ScpiNode found = null;
                if (index < path.Length && Matches(child.name, path[index]))
                    found = child.Find(path, index + 1, query);
                if (found == null && child.optional)
                    found = child.Find(path, index, query);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// Parameters, the action they feed and, for a query, the parameters it answers; a built-in
    /// instead answers from the session alone.
    /// </summary>
    public abstract class ScpiOperation
    {
        readonly ScpiParameter[] inputs;
        readonly UIAction action;
        readonly ScpiParameter[] outputs;
        readonly Func<SessionId, string> builtIn;

        internal ScpiOperation(ScpiParameter[] inputs, UIAction action, ScpiParameter[] outputs, Func<SessionId, string> builtIn)
        {
            this.inputs = inputs ?? new ScpiParameter[0];
            this.action = action;
            this.outputs = outputs;
            this.builtIn = builtIn;
        }

        /// <summary>
        /// Runs under the parser's lock, so one command runs at a time; built-ins touch only
        /// their session and run outside it, so *OPC? does not hold up other sessions.
        /// </summary>
        internal string Execute(SessionId session, IList<Token> tokens, object sync)
        {
            if (builtIn != null)
            {
                ScpiParameter.Bind(inputs, tokens);
                return builtIn(session);
            }
            lock (sync)
            {
                ScpiParameter.Bind(inputs, tokens);
                if (action != null)
                    action.Invoke(session);
                return outputs == null ? null : string.Join(",", outputs.Select(p => p.Format()));
            }
        }
    }

    public class ScpiCommand : ScpiOperation
    {
        public ScpiCommand(ScpiParameter[] parameters, CommandUIAction action)
            : base(parameters, action, null, null)
        { }

        internal ScpiCommand(Action<SessionId> builtIn)
            : base(null, null, null, s => { builtIn(s); return null; })
        { }
    }

    public class ScpiQuery : ScpiOperation
    {
        public ScpiQuery(ScpiParameter[] inputs, QueryUIAction action, ScpiParameter[] outputs)
            : base(inputs, action, outputs, null)
        { }

        internal ScpiQuery(Func<SessionId, string> builtIn)
            : base(null, null, null, builtIn)
        { }
    }
}
