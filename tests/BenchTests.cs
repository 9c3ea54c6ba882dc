/*
 * Drives the bench commands over a live SCPI connection: bench type, preset groups and setups,
 * application definitions, loading a setup from a block, renaming it and setting parameters. Each
 * test opens workspace Alpha, then checks answer lines or entries popped by SYST:ERR?, with the
 * expected error text built by Remote.Rc. Units in one message are split by semicolons, and their
 * answers share one line the same way.
 */
using Xunit;

namespace Tests
{
    public class BenchTests
    {
        [Fact]
        public void TypeSwitchesTheWorkingFixture()
        {
            using (Remote remote = Remote.Opened())
            {
                // The leading colon sends the second header back to the root, so both selects are
                // full paths; Curve, selected last, ends up as the working setup.
                remote.Send("PRES:SET:SEL 'Vth';:PRES:SET:SEL 'Curve'");
                Assert.Equal("\"Curve\"", remote.Ask("NAME?"));
                remote.Send("TYPE APPL");
                Assert.Equal("\"Vth\"", remote.Ask("NAME?"));
                // After TYPE CLASSIC there is no working setup, so NAME? answers nothing and the
                // line holds only the error entry; BENC:TYPE TRAC then brings Curve back.
                remote.Send("TYPE CLASSIC");
                Assert.Equal(Remote.Rc("No test setup is ready."), remote.Ask("NAME?;SYST:ERR?"));
                remote.Send("BENC:TYPE TRAC");
                Assert.Equal("\"Curve\"", remote.Ask("NAME?"));
            }
        }

        [Fact]
        public void PresetGroupsAreListedAndSelected()
        {
            using (Remote remote = Remote.Opened())
            {
                // Commas separate list items within one answer and the semicolon separates the two
                // queries' answers: the catalog first, then the selected group.
                Assert.Equal("\"Basic\",\"Spare\";\"Basic\"", remote.Ask("PRES:CAT?;PRES:NAME?"));
                remote.Send("PRES:OPEN 'Spare'");
                Assert.Equal("\"Spare\"", remote.Ask("PRES:SEL:NAME?"));
                remote.Send("PRES:OPEN 'Nope'");
                Assert.Equal(Remote.Rc("Preset group 'Nope' was not found."), remote.Error());
            }
        }

        [Fact]
        public void PresetSetupsOfTheSelectedGroupAreListedAndSelected()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("\"Sweep\",\"Vth\",\"Curve\"", remote.Ask("PRES:SET:CAT?"));
                remote.Send("PRES:SET:SEL 'Sweep'");
                Assert.Equal("\"Sweep\"", remote.Ask("NAME?"));
                remote.Send("PRES:OPEN 'Spare'");
                // Spare holds no setups, so the catalog answers an empty line, and selecting Vth
                // then fails against the now selected group.
                Assert.Equal("", remote.Ask("PRES:SET:CAT?"));
                remote.Send("PRES:SET:SEL 'Vth'");
                Assert.Equal(Remote.Rc("Setup 'Vth' was not found in the preset group."), remote.Error());
            }
        }

        [Fact]
        public void ApplicationDefinitionBecomesTheWorkingSetup()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("\"Idss\",\"Gm\"", remote.Ask("APP:CAT?"));
                remote.Send("APPLICATION:SEL 'Idss'");
                Assert.Equal("\"Idss\";\"nobody\"", remote.Ask("NAME?;STR? 'Operator'"));
                remote.Send("APP:SEL 'Nope'");
                Assert.Equal(Remote.Rc("Application test definition 'Nope' was not found."), remote.Error());
            }
        }

        /// <summary>
        /// Frames text as a definite-length block: '#', the count of length digits, the length,
        /// then the content; for "abc" that gives "#13abc". The length counts characters, which
        /// match bytes here because the content is plain ASCII.
        /// </summary>
        static string Block(string content)
        {
            int length = content.Length;
            return "#" + length.ToString().Length + length + content;
        }

        [Fact]
        public void LoadedSetupBecomesTheWorkingOne()
        {
            using (Remote remote = Remote.Opened())
            {
                // The line feed inside the content stays in the message because the server reads
                // the block by its stated length instead of ending the message there.
                remote.Send("LOAD " + Block("xx<Setup Name=\"Loaded\" Kind=\"Application\">\n<Parameter Name=\"V\" Type=\"Numeric\" Value=\"2\" /><Parameter Name=\"C\" Type=\"Resource\" Value=\"SMU1\" /></Setup>"));
                Assert.Equal("\"Loaded\";2", remote.Ask("NAME?;NUMB? 'V'"));
                // A resource parameter without a Values list allows no resource.
                remote.Send("STR 'C','SMU1'");
                Assert.Equal(Remote.Rc("'SMU1' is not one of the parameter's resources."), remote.Error());
            }
        }

        [Fact]
        public void MalformedLoadQueuesTheHostError()
        {
            using (Remote remote = Remote.Opened())
            {
                remote.Send("LOAD:SET " + Block("<Setup Name=\"Bad\" Kind=\"Oven\" />"));
                // Only the prefix is fixed, code 101 and the host error kind; the text after the
                // colon is not checked.
                Assert.StartsWith("101,\"Host application error;Setup.ImportFailed: ", remote.Error());
                Assert.Equal(Remote.Rc("No test setup is ready."), remote.Ask("NAME?;SYST:ERR?"));
            }
        }

        [Fact]
        public void NameRenamesTheWorkingSetup()
        {
            using (Remote remote = Remote.Opened())
            {
                remote.Send("NAME 'x'");
                Assert.Equal(Remote.Rc("No test setup is ready."), remote.Error());
                // Renaming needs a working setup; SEL:NAME is sent from the root once Sweep is
                // selected.
                remote.Send("PRES:SET:SEL 'Sweep';:SEL:NAME 'Renamed'");
                Assert.Equal("\"Renamed\"", remote.Ask("NAME?"));
            }
        }

        [Fact]
        public void ParametersAreSetAndReadDutFirst()
        {
            using (Remote remote = Remote.Opened())
            {
                remote.Send("APP:SEL 'Idss'");
                Assert.Equal("0.2", remote.Ask("NUMB? 'Vd'"));
                remote.Send("NUMB 'Vd',1.25;STR 'Gate','SMU1';STR 'Operator','me'");
                Assert.Equal("1.25;\"SMU1\";\"me\"", remote.Ask("NUMB? 'Vd';STR? 'Gate';STR? 'Operator'"));
            }
        }

        [Fact]
        public void ParameterErrorsAreQueued()
        {
            using (Remote remote = Remote.Opened())
            {
                remote.Send("PRES:SET:SEL 'Sweep';STR? 'Vd'");
                Assert.Equal(Remote.Rc("The working setup is not an application test setup."), remote.Error());
                // One message carries five units: the select succeeds and each of the other four
                // fails, queuing its error in order; the errors are then popped oldest first.
                remote.Send("PRES:SET:SEL 'Vth';STR? 'Nope';STR 'Vd','abc';STR 'Drain','SMU7';NUMB? 'Drain'");
                Assert.Equal(Remote.Rc("Parameter 'Nope' was not found."), remote.Error());
                Assert.Equal(Remote.Rc("'abc' is not a numeric expression."), remote.Error());
                Assert.Equal(Remote.Rc("'SMU7' is not one of the parameter's resources."), remote.Error());
                Assert.Equal(Remote.Rc("Parameter 'Drain' is not numeric."), remote.Error());
                // The failed sets changed nothing: Vd and Drain still hold the values they had
                // before.
                Assert.Equal("0.1;\"SMU1\"", remote.Ask("NUMB? 'Vd';STR? 'Drain'"));
            }
        }
    }
}
