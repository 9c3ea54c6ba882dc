// Stand-in for the outside SCPI framework, which no registry serves:
// a small working replacement written from the calls in src/. This file: the TCP server, one
// session a connection, one program message a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
    public class Socket488Server : IDisposable
    {
        readonly ScpiParser parser;
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// Listens on the port, any local address, from here on. The length limit and the flag
        /// are not needed by this replacement.
        /// </summary>
        public Socket488Server(ScpiParser parser, int port, int maxLength, bool flag)
        {
            this.parser = parser;
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Thread accepting = new Thread(Accept);
            accepting.IsBackground = true;
            accepting.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
                foreach (TcpClient client in clients)
                    client.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    Thread serving = new Thread(() => Serve(client));
                    serving.IsBackground = true;
                    serving.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// A program message ends at a line feed outside quotes and blocks; its answer, if any,
        /// goes back with a line feed.
        /// </summary>
        void Serve(TcpClient client)
        {
            SessionId session = new SessionId();
            try
            {
                NetworkStream network = client.GetStream();
                Stream input = new BufferedStream(network);
                MemoryStream message = new MemoryStream();
                int quote = 0, next = -1, b;
                while ((b = next >= 0 ? next : input.ReadByte()) >= 0)
                {
                    next = -1;
                    if (b == '\n' && quote == 0)
                    {
                        string answer = parser.Execute(session, ScpiParser.Wire.GetString(message.ToArray()));
                        message.SetLength(0);
                        if (answer != null)
                        {
                            byte[] bytes = ScpiParser.Wire.GetBytes(answer + "\n");
                            network.Write(bytes, 0, bytes.Length);
                        }
                        continue;
                    }
                    message.WriteByte((byte)b);
                    if (quote != 0)
                    {
                        if (b == quote)
                            quote = 0;
                    }
                    else if (b == '\'' || b == '"')
                        quote = b;
                    else if (b == '#' && (next = input.ReadByte()) >= '1' && next <= '9')
                    {
                        message.WriteByte((byte)next);
                        byte[] digits = Read(input, next - '0');
                        message.Write(digits, 0, digits.Length);
                        byte[] data = Read(input, int.Parse(ScpiParser.Wire.GetString(digits)));
                        message.Write(data, 0, data.Length);
                        next = -1;
                    }
                }
            }
            catch (Exception)
            {
                // a closed connection or a broken block header ends the session
            }
            finally
            {
                session.Close();
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        static byte[] Read(Stream input, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = input.Read(data, read, count - read)) == 0)
                    throw new EndOfStreamException();
            return data;
        }
    }
}
