/*
 * Tests of the workspace commands sent through Remote: the catalog, opening, the state and name
 * queries, and closing. The default bench data yields Alpha, Beta and Lab, and a data file with no
 * workspaces yields an error instead. A failed open still completes *OPC? with 1 and leaves its
 * reason in the error queue.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class WorkspaceTests
    {
        [Fact]
        public void CatalogListsOwnerThenSharedWorkspaces()
        {
            using (Remote remote = new Remote())
            {
                Assert.Equal("\"Alpha\",\"Beta\",\"Lab\"", remote.Ask("WORK:CAT?"));
            }
        }

        [Fact]
        public void CatalogWithoutWorkspacesQueuesNoWorkspaceExist()
        {
            string dataFile = Path.GetTempFileName();
            // The bench has a mainframe but no workspace entries.
            File.WriteAllText(dataFile, "<Bench><Mainframe Model=\"M\" /></Bench>");
            using (Remote remote = new Remote(dataFile))
            {
                Assert.Equal(Remote.Rc("No workspace exists."), remote.Ask("WORK:CAT?;SYST:ERR?"));
            }
            File.Delete(dataFile);
        }

        [Fact]
        public void OpenMakesTheWorkspaceCurrent()
        {
            using (Remote remote = new Remote())
            {
                Assert.Equal("CLOSE", remote.Ask("WORK:STAT?"));
                Assert.Equal("1", remote.Ask("WORK:OPEN 'Lab';*OPC?"));
                // The answers to two queries come back in one reply, joined by ";".
                Assert.Equal("OPEN;\"Lab\"", remote.Ask("WORK:STAT?;WORK:SEL:NAME?"));
            }
        }

        [Fact]
        public void OpenRefusesUnknownNamesAndASecondWorkspace()
        {
            using (Remote remote = new Remote())
            {
                Assert.Equal("1", remote.Ask("WORK:OPEN 'nope';*OPC?"));
                Assert.Equal(Remote.Rc("Workspace 'nope' was not found."), remote.Error());
                // After Open, WORK:NAME? answers Alpha, and a later open of Beta is refused
                // without changing the current workspace.
                remote.Open();
                Assert.Equal("1", remote.Ask("WORK:OPEN 'Beta';*OPC?"));
                Assert.Equal(Remote.Rc("A workspace is already open."), remote.Error());
                Assert.Equal("\"Alpha\"", remote.Ask("WORK:NAME?"));
            }
        }

        [Fact]
        public void NameWithoutAnOpenWorkspaceAnswersOnlyTheError()
        {
            using (Remote remote = new Remote())
            {
                // The failing name query adds no field, so the reply holds only the error.
                Assert.Equal(Remote.Rc("No workspace is open."), remote.Ask("WORK:NAME?;SYST:ERR?"));
            }
        }

        [Fact]
        public void CloseLeavesStateClose()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("1", remote.Ask("WORK:CLOS;*OPC?"));
                Assert.Equal("CLOSE", remote.Ask("WORK:STAT?"));
                // Opening again shows the workspace can be reopened from the CLOSE state.
                remote.Open();
            }
        }
    }
}
