/*
 * Owns one RemoteControlServer, on port 5025 or a given port, and starts it only when the
 * STA_DISABLE_REMOTE environment variable is unset.
 */
using System;

using Agilent.B1500.Session.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    public class RemoteController
    {
        private const int DefaultPort = 5025;

        /// <summary>
        /// Built in the constructor and used by both Start and Stop.
        /// </summary>
        readonly RemoteControlServer server;

        public RemoteController(IServiceEntry entry)
            : this(entry, DefaultPort)
        { }

        public RemoteController(IServiceEntry entry, int port)
        {
            server = new RemoteControlServer(entry, port);
        }

        public void Start()
        {
            // Any value of the variable, even an empty string, skips the start.
            if (!IsEnabled())
                return;

            try
            {
                server.Start();
                RemoteTracer.Inform("[RemoteController] Started Server:");
            }
            catch (Exception ex)
            {
                // Start failures are logged and swallowed, so the caller cannot tell the server
                // did not start.
                RemoteTracer.Inform("[RemoteController] Cannot start server: {0}", ex);
            }
        }

        public void Stop()
        {
            RemoteTracer.Inform("[RemoteController] Stopping server...");
            // Stop does not check IsEnabled, so it reaches the server even when Start skipped it.
            server.Stop();
            RemoteTracer.Inform("[RemoteController] Server stopped.");
        }

        static bool IsEnabled()
        {
            try
            {
                string remoteDisabled = System.Environment.GetEnvironmentVariable("STA_DISABLE_REMOTE");
                return (remoteDisabled == null);
            }
            catch
            {
                // If the variable cannot be read, remote control counts as enabled.
                return true;
            }
        }
    }
}
