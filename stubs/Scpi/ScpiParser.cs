// Stand-in for the outside SCPI framework, which no registry serves: a
// small working replacement written from the calls in src/. This file: the parser of program
// messages, and the built-in commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Agilent.Cdf.Api.UI.Scpi
{
    public class ScpiParser
    {
        /// <summary>
        /// Bytes and characters map one to one on the wire, so blocks keep every byte.
        /// </summary>
        internal static readonly Encoding Wire = Encoding.GetEncoding(28591);

        readonly object sync = new object();

        public ScpiParser(ScpiTree tree)
        {
            Tree = tree;
            tree.Root.AddChild("*IDN", null, new ScpiQuery(s => tree.Identification.ToString()));
            tree.Root.AddChild("*OPC", null, new ScpiQuery(s => { s.WaitPending(); return "1"; }));
            tree.Root.AddChild("*WAI", new ScpiCommand(s => s.WaitPending()), null);
            tree.Root.AddChild("*CLS", new ScpiCommand(s => s.Clear()), null);
            tree.AddNodeToRoot("SYSTem").AddChild("ERRor").AddChild("[NEXT]", null, new ScpiQuery(s => s.NextError()));
        }

        public ScpiTree Tree { get; }

        /// <summary>
        /// Runs each ;-separated unit of the message, each resolved from the root, and answers
        /// the queries' answers joined with ';', or null when no query answered. A unit that
        /// fails answers nothing and puts its error into the session's queue; the later units
        /// still run.
        /// </summary>
        internal string Execute(SessionId session, string message)
        {
            List<string> answers = new List<string>();
            try
            {
                foreach (KeyValuePair<string, List<Token>> unit in Split(message))
                {
                    try
                    {
                        bool query = unit.Key.EndsWith("?");
                        string[] path = unit.Key.TrimStart(':').TrimEnd('?').Split(':');
                        ScpiNode node = Tree.Root.Find(path, 0, query);
                        if (node == null)
                            throw new InstrumentException(ScpiStatusNumber.UndefinedHeader, unit.Key);
                        string answer = query ? node.Query.Execute(session, unit.Value, sync) : node.Command.Execute(session, unit.Value, sync);
                        if (answer != null)
                            answers.Add(answer);
                    }
                    catch (Exception ex)
                    {
                        session.Push(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                session.Push(ex);
            }
            return answers.Count == 0 ? null : string.Join(";", answers);
        }

        /// <summary>
        /// The units of a message: each header with its parameter tokens.
        /// </summary>
        static List<KeyValuePair<string, List<Token>>> Split(string message)
        {
            List<KeyValuePair<string, List<Token>>> units = new List<KeyValuePair<string, List<Token>>>();
            List<Token> tokens = null;
            int i = 0;
            while (true)
            {
                while (i < message.Length && char.IsWhiteSpace(message[i]))
                    i++;
                if (i == message.Length)
                    return units;
                if (message[i] == ';')
                {
                    tokens = null;
                    i++;
                }
                else if (tokens == null)
                {
                    int start = i;
                    while (i < message.Length && !char.IsWhiteSpace(message[i]) && message[i] != ';')
                        i++;
                    tokens = new List<Token>();
                    units.Add(new KeyValuePair<string, List<Token>>(message.Substring(start, i - start), tokens));
                }
                else if (message[i] == ',')
                    i++;
                else
                    tokens.Add(ReadToken(message, ref i));
            }
        }

        static Token ReadToken(string message, ref int i)
        {
            char c = message[i];
            if (c == '\'' || c == '"')
            {
                StringBuilder text = new StringBuilder();
                for (i++; i < message.Length; i++)
                {
                    if (message[i] != c)
                        text.Append(message[i]);
                    else if (i + 1 < message.Length && message[i + 1] == c)
                        text.Append(message[i++]);
                    else
                        break;
                }
                i++;
                return new Token(text.ToString(), true, false);
            }
            if (c == '#' && i + 1 < message.Length && message[i + 1] >= '1' && message[i + 1] <= '9')
            {
                int digits = message[i + 1] - '0';
                int length = int.Parse(message.Substring(i + 2, digits), CultureInfo.InvariantCulture);
                i += 2 + digits + length;
                return new Token(message.Substring(i - length, length), false, true);
            }
            int begin = i;
            while (i < message.Length && message[i] != ',' && message[i] != ';')
                i++;
            return new Token(message.Substring(begin, i - begin).Trim(), false, false);
        }
    }
}
