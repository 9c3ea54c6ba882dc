using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Agilent.B1500.RemoteControl;
using Agilent.B1500.Session;
using Xunit;

// The console's named wait handles and the SCPI sessions are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The plug-in as the host runs it: RemoteController on a free port with the stand-in service
    /// entry, started, and a TCP client that talks SCPI to it.
    /// </summary>
    public sealed class Remote : IDisposable
    {
        static readonly Encoding Wire = Encoding.GetEncoding(28591);

        readonly RemoteController controller;
        readonly TcpClient client;
        readonly Stream stream;

        public Remote(string dataFile = "bench.xml")
        {
            Port = FreePort();
            controller = new RemoteController(new ServiceEntry(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile)), Port);
            controller.Start();
            client = new TcpClient("127.0.0.1", Port);
            client.ReceiveTimeout = 30000;
            stream = client.GetStream();
        }

        public int Port { get; }

        /// <summary>
        /// A started remote with workspace Alpha open.
        /// </summary>
        public static Remote Opened()
        {
            Remote remote = new Remote();
            remote.Open();
            return remote;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The text of a RemoteControlError entry as SYSTem:ERRor? answers it.
        /// </summary>
        public static string Rc(string text)
        {
            return "201,\"Remote control error;" + text + "\"";
        }

        public void Send(string message)
        {
            byte[] bytes = Wire.GetBytes(message + "\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Sends the message and reads its answer line.
        /// </summary>
        public string Ask(string message)
        {
            Send(message);
            StringBuilder answer = new StringBuilder();
            for (int b = Next(); b != '\n'; b = Next())
                answer.Append((char)b);
            return answer.ToString();
        }

        /// <summary>
        /// Sends the query and reads its definite-length block answer, as UTF-8 text.
        /// </summary>
        public string Block(string query)
        {
            Send(query);
            Assert.Equal('#', (char)Next());
            byte[] length = Read(Next() - '0');
            string data = Encoding.UTF8.GetString(Read(int.Parse(Wire.GetString(length))));
            Assert.Equal('\n', (char)Next());
            return data;
        }

        public string Error()
        {
            return Ask("SYST:ERR?");
        }

        public void Open()
        {
            Assert.Equal("1", Ask("WORK:OPEN 'Alpha';*OPC?"));
        }

        public void Dispose()
        {
            client.Close();
            controller.Stop();
        }

        int Next()
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        byte[] Read(int count)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
                data[i] = (byte)Next();
            return data;
        }
    }
}
