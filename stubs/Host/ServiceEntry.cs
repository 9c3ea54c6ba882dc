// Stand-in for the host application that loads this plug-in: its service entry, built in memory
// from a data file such as bench.xml, and its workspace management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Workspace.ServiceInterface;

namespace Agilent.B1500.Session
{
    public class ServiceEntry : IServiceEntry, IWorkspaceServiceProvider, ITestBenchServiceProvider, IConfigurationServiceProvider
    {
        public ServiceEntry(string dataFile)
        {
            XElement data = XElement.Load(dataFile);
            Configuration configuration = new Configuration(data.Element("Mainframe"));
            WorkspaceManagement = new Workspaces(data.Elements("Workspace"));
            TestBench = new Bench(data, configuration);
            Configuration = configuration;
        }

        public IWorkspaceServiceProvider WorkspaceServiceProvider { get { return this; } }
        public ITestBenchServiceProvider TestBenchServiceProvider { get { return this; } }
        public IConfigurationServiceProvider ConfigurationServiceProvider { get { return this; } }

        public IWorkspaceManagement WorkspaceManagement { get; }
        public ITestBench TestBench { get; }
        public IConfiguration Configuration { get; }
    }

    static class HostThread
    {
        /// <summary>
        /// Does the action each time the request is signalled, as the host's own threads do.
        /// </summary>
        internal static void Answer(WaitHandle request, Action action)
        {
            Thread thread = new Thread(() =>
            {
                while (request.WaitOne())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    /// <summary>
    /// Owner and shared workspaces; none is open at start.
    /// </summary>
    class Workspaces : IWorkspaceManagement
    {
        readonly WorkspaceInfo[] owner;
        readonly WorkspaceInfo[] shared;
        readonly ManualResetEvent ready = new ManualResetEvent(false);

        internal Workspaces(IEnumerable<XElement> workspaces)
        {
            owner = Catalog(workspaces, false);
            shared = Catalog(workspaces, true);
            HostThread.Answer(DisplayWorkspaceRequested, () => ready.Set());
            HostThread.Answer(DestroyWorkspaceRequested, () =>
            {
                ready.Reset();
                CurrentWorkspace = null;
            });
        }

        static WorkspaceInfo[] Catalog(IEnumerable<XElement> workspaces, bool shared)
        {
            return workspaces.Where(w => ((bool?)w.Attribute("Shared") ?? false) == shared)
                .Select(w => new WorkspaceInfo((string)w.Attribute("Name"), (shared ? "shared/" : "owner/") + (string)w.Attribute("Name")))
                .ToArray();
        }

        public WorkspaceInfo[] GetOwnerWorkspaceCatalog() { return owner; }
        public WorkspaceInfo[] GetSharedWorkspaceCatalog() { return shared; }

        public WorkspaceInfo CurrentWorkspace { get; private set; }

        public void OpenWorkspace(string moduleId)
        {
            CurrentWorkspace = owner.Concat(shared).First(w => w.ModuleId == moduleId);
        }

        public EventWaitHandle DisplayWorkspaceRequested { get; } = new AutoResetEvent(false);
        public EventWaitHandle DestroyWorkspaceRequested { get; } = new AutoResetEvent(false);
        public WaitHandle WorkspaceReady { get { return ready; } }
    }
}
