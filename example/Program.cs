// Example host: does the part of the host application that loads this plug-in, and no more. It
// builds the stand-in service entry from a data file, creates the RemoteController, starts it,
// and stops it on Enter or at the end of standard input.
// Usage: Example [port] [data file]   (defaults: 5025, bench.xml beside the program)
using System;
using System.IO;
using Agilent.B1500.RemoteControl;
using Agilent.B1500.Session;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.xml");
            ServiceEntry entry = new ServiceEntry(dataFile);
            RemoteController controller = args.Length > 0 ? new RemoteController(entry, int.Parse(args[0])) : new RemoteController(entry);

            controller.Start();
            Console.WriteLine("Remote control on port {0}; the log above tells whether it started. Press Enter to stop.", args.Length > 0 ? args[0] : "5025");
            Console.ReadLine();
            controller.Stop();
        }
    }
}
