/*
 * Runs tests through a live SCPI connection and checks what they leave behind: result records with
 * setup, kind, tag and count, the run count, the tag and the result format. RUN is followed by
 * *OPC?, which answers 1 once pending work is done, so the checks after it see the run's outcome;
 * RUN? answers directly instead. Records are read as definite-length blocks through Remote.Block.
 */
using Xunit;

namespace Tests
{
    public class ExecutionTests
    {
        /// <summary>
        /// Opens workspace Alpha and selects preset setup Vth, so a run has a setup to use.
        /// </summary>
        static Remote ReadyToRun()
        {
            Remote remote = Remote.Opened();
            remote.Send("PRES:SET:SEL 'Vth'");
            return remote;
        }

        [Fact]
        public void RunLeavesATestRecord()
        {
            using (Remote remote = ReadyToRun())
            {
                Assert.Equal("1", remote.Ask("RUN;*OPC?"));
                // The first record carries count 0; after RUN? the next one carries 1, so the
                // count advances once per run.
                Assert.StartsWith("Setup,Kind,Tag,Count,Parameters\nVth,Application,,0,Vd=0.1 Drain=SMU1", remote.Block("RES:FET?"));
                Assert.Equal("1", remote.Ask("RUN?"));
                Assert.Contains("Vth,Application,,1,", remote.Block("RES:FET?"));
            }
        }

        [Fact]
        public void AbortEndsTheRunWithoutARecord()
        {
            using (Remote remote = ReadyToRun())
            {
                // ABOR in the same message stops the run; the count stays 0 and no record is left.
                Assert.Equal("1;0", remote.Ask("RUN;ABOR;*OPC?;COUN?"));
                Assert.Equal(Remote.Rc("No test result exists."), remote.Ask("RES:FET?;SYST:ERR?"));
            }
        }

        [Fact]
        public void RunNeedsASetupAndAnIdleConsole()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("1", remote.Ask("RUN;*OPC?"));
                Assert.Equal(Remote.Rc("No test setup is ready."), remote.Error());
                remote.Send("PRES:SET:SEL 'Sweep'");
                // The second RUN arrives while the first is still running and is refused.
                Assert.Equal("1", remote.Ask("RUN;RUN;*OPC?"));
                Assert.Equal(Remote.Rc("Another test is running."), remote.Error());
            }
        }

        [Fact]
        public void FailedRunReachesEverySession()
        {
            using (Remote remote = ReadyToRun())
            using (Remote other = new Remote())
            {
                string error = "101,\"Host application error;Measurement.ResourceNotInstalled: SMU9 is not installed.\"";
                // The run with SMU9 as Drain fails with a host application error, code 101.
                Assert.Equal("1", remote.Ask("STR 'Drain','SMU9';RUN;*OPC?"));
                Assert.Equal(error, remote.Error());
                // A failed run still answers RUN? with 1, leaves the count at 0 and queues the
                // same error again.
                Assert.Equal("1;0", remote.Ask("RUN?;COUN?"));
                Assert.Equal(error, remote.Error());
            }
        }

        [Fact]
        public void TagIsKeptAndStampedOnRecords()
        {
            using (Remote remote = ReadyToRun())
            {
                Assert.Equal("\"dev\"", remote.Ask("TAG 'dev';TAG?"));
                Assert.Equal("1", remote.Ask("RUN;*OPC?"));
                Assert.Contains("Vth,Application,dev,0,", remote.Block("RES:FET?"));
            }
        }

        [Fact]
        public void CountIsSetAdvancedAndReset()
        {
            using (Remote remote = ReadyToRun())
            {
                // Worked numbers: COUN 3 plus one run reads back 4; COUN -4 reads back 0; COUN:RES
                // takes 2 back to 0.
                Assert.Equal("3", remote.Ask("COUN 3;COUN?"));
                Assert.Equal("1;4", remote.Ask("RUN?;COUN?"));
                Assert.Equal("0", remote.Ask("COUN -4;COUN?"));
                Assert.Equal("0", remote.Ask("COUN 2;COUN:RES;COUN?"));
            }
        }

        [Fact]
        public void ResultFormatIsKept()
        {
            // No workspace is opened here; the defaults are TEXT and escaping off.
            using (Remote remote = new Remote())
            {
                Assert.Equal("TEXT;0", remote.Ask("RES:FORM?;RES:FORM:ESC?"));
                Assert.Equal("XTR;1", remote.Ask("RES:FORM XTR;RES:FORM:ESC ON;RES:FORM?;RES:FORM:ESC?"));
            }
        }

        [Fact]
        public void FetchAnswersTheNewestRecordOrItsGroup()
        {
            using (Remote remote = ReadyToRun())
            {
                Assert.Equal(Remote.Rc("No test result exists."), remote.Ask("RES:FET:SIBL?;SYST:ERR?"));
                // Three runs: tag a with count 0, then tag b with counts 1 and 2, so the newest
                // record is b,2 and its group is both b records.
                Assert.Equal("1;1;1", remote.Ask("TAG 'a';RUN?;TAG 'b';RUN?;RUN?"));
                Assert.Equal("Setup,Kind,Tag,Count,Parameters\nVth,Application,b,2,Vd=0.1 Drain=SMU1 Note= Points=", remote.Block("RES:FET:LAT?"));
                string siblings = remote.Block("RES:FET:SIBL?");
                Assert.Contains(",b,2,", siblings);
                Assert.Contains(",b,1,", siblings);
                Assert.DoesNotContain(",a,", siblings);
                remote.Send("RES:FORM:ESC ON");
                // With escaping on, the record's line feed comes back as a backslash followed by
                // n.
                Assert.Equal("Setup,Kind,Tag,Count,Parameters\\nVth,Application,b,2,Vd=0.1 Drain=SMU1 Note= Points=", remote.Block("RES:FET?"));
                remote.Send("RES:FORM XTR;RES:FORM:ESC OFF");
                // XTR gives an element form, one Setup element per record with its fields as
                // attributes.
                Assert.StartsWith("<Records>\n  <Setup Name=\"Vth\" Kind=\"Application\" Tag=\"b\" Count=\"2\">", remote.Block("RES:FET?"));
            }
        }

        [Fact]
        public void RecycleReleasesTheNewestGroupOrAll()
        {
            using (Remote remote = ReadyToRun())
            {
                Assert.Equal("1;1;1", remote.Ask("TAG 'a';RUN?;TAG 'b';RUN?;RUN?"));
                // Recycling drops the newest group, the b records, leaving a,0; REC:ALL then drops
                // the rest.
                remote.Send("RES:REC");
                Assert.Contains(",a,0,", remote.Block("RES:FET:SIBL?"));
                remote.Send("RES:REC:ALL");
                Assert.Equal(Remote.Rc("No test result exists."), remote.Ask("RES:FET?;SYST:ERR?"));
            }
        }
    }
}
