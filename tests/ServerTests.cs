/*
 * xUnit tests that drive the remote-control server through the Remote helper. They check the
 * identification reply, that disposing the helper frees the port, and that the STA_DISABLE_REMOTE
 * variable keeps Start from listening. They also check the error queue's order and clearing, and
 * that each workspace-bound command queues the no-workspace error while none is open.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Agilent.B1500.RemoteControl;
using Agilent.B1500.Session;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        /// <summary>
        /// A refused loopback connection throws SocketException and counts as not listening; a
        /// successful client is disposed at once.
        /// </summary>
        static bool Listens(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void StartServesIdentificationAndStopClosesThePort()
        {
            // Standard error goes into a StringWriter so the start and stop log lines can be
            // checked, and the finally block restores it even when an assertion fails.
            TextWriter standardError = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            int port;
            try
            {
                using (Remote remote = new Remote())
                {
                    // The port is read inside the using so it can still be probed after disposal.
                    port = remote.Port;
                    Assert.Matches("^RemoteControl," + Dns.GetHostName() + @",\d+\.\d+\.\d+\.\d+$", remote.Ask("*IDN?"));
                }
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.False(Listens(port));
            Assert.Contains("Agilent.B1500.RemoteControl.RemoteControlServer.Start.NlsMessage", log.ToString());
            Assert.Contains("Agilent.B1500.RemoteControl.RemoteControlServer.Stop.NlsMessage", log.ToString());
        }

        [Fact]
        public void StartOpensNothingWhenRemoteIsDisabled()
        {
            int port = Remote.FreePort();
            RemoteController controller = new RemoteController(new ServiceEntry(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.xml")), port);
            // The variable is set after construction and before Start, so the test expects Start
            // to read it.
            Environment.SetEnvironmentVariable("STA_DISABLE_REMOTE", "1");
            try
            {
                controller.Start();
                Assert.False(Listens(port));
            }
            finally
            {
                // The variable is cleared before Stop so that later tests in the same process
                // still start servers.
                Environment.SetEnvironmentVariable("STA_DISABLE_REMOTE", null);
                controller.Stop();
            }
        }

        [Fact]
        public void ErrorQueueAnswersOldestFirstAndClears()
        {
            using (Remote remote = new Remote())
            {
                // Both queries fail in order, so two errors are queued, oldest first, and a third
                // read finds the queue empty.
                remote.Send("WORK:NAME?;FOO?");
                Assert.Equal(Remote.Rc("No workspace is open."), remote.Error());
                Assert.Equal("-113,\"Undefined header;FOO?\"", remote.Error());
                Assert.Equal("0,\"No error\"", remote.Error());
                remote.Send("WORK:NAME?;*CLS");
                Assert.Equal("0,\"No error\"", remote.Error());
            }
        }

        [Theory]
        [InlineData("PRES:CAT?")]
        [InlineData("PRES:OPEN 'Basic'")]
        [InlineData("PRES:SET:CAT?")]
        [InlineData("APP:CAT?")]
        [InlineData("TYPE CLAS")]
        [InlineData("LOAD #14<a/>")]
        [InlineData("NAME?")]
        [InlineData("STR? 'Vd'")]
        [InlineData("RUN")]
        [InlineData("RUN?")]
        [InlineData("ABOR")]
        [InlineData("TAG 'x'")]
        [InlineData("COUN?")]
        [InlineData("RES:FET?")]
        [InlineData("RES:REC:ALL")]
        [InlineData("CAL:ZERO?")]
        [InlineData("CAL:ZERO:MEAS")]
        [InlineData("STAND:STAT?")]
        [InlineData("WORK:CLOS")]
        public void CommandsBeforeAWorkspaceIsOpenQueueWorkspaceNotReady(string command)
        {
            using (Remote remote = new Remote())
            {
                // Queries that fail give no answer, so the reply is "1;" from *OPC? followed by
                // the error, and Substring(2) drops those two characters.
                Assert.Equal(Remote.Rc("No workspace is open."), remote.Ask(command + ";*OPC?;SYST:ERR?").Substring(2));
            }
        }
    }
}
