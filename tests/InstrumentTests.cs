/*
 * Checks instrument settings over SCPI: which SMUs zero cancel applies to, the offsets its
 * measurement fills for each SMU, PLC and full range per SMU, standby, and the unit layout.
 */
using Xunit;

namespace Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void ZeroCancelSmusAreMarkedAndApplied()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal(";0", remote.Ask("CAL:ZERO?;CAL:ZERO:STAT?"));
                // Setting a list marks those SMUs and the state reads 1; with nothing marked the
                // list answers empty before the semicolon and the state reads 0.
                Assert.Equal("\"SMU1\",\"SMU2\";1", remote.Ask("CAL:ZERO 'SMU1','SMU2';CAL:ZERO?;CAL:ZERO:STAT?"));
                Assert.Equal(";0", remote.Ask("CAL:ZERO:OFF:ALL;CAL:SMU:ZERO:ON?;CAL:ZERO:STAT?"));
                Assert.Equal("\"SMU1\",\"SMU2\",\"SMU3\",\"SMU4\",\"SMU5\",\"SMU6\"", remote.Ask("CAL:ZERO:ON:ALL;CAL:ZERO?"));
            }
        }

        [Fact]
        public void UnknownSmuChangesNothing()
        {
            using (Remote remote = Remote.Opened())
            {
                // The second command names an unknown SMU and is refused whole: SMU1 is not marked
                // either, and SMU3 from the first command stays.
                remote.Send("CAL:ZERO 'SMU3';CAL:ZERO 'SMU1','SMU8'");
                Assert.Equal(Remote.Rc("SMU 'SMU8' was not found."), remote.Error());
                Assert.Equal("\"SMU3\"", remote.Ask("CAL:ZERO?"));
            }
        }

        [Fact]
        public void ZeroCancelMeasurementFillsOffsetsByKind()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("0,0,0,0", remote.Ask("CAL:ZERO:MEAS? 'SMU1'"));
                Assert.Equal("1", remote.Ask("CAL:ZERO:MEAS;*OPC?"));
                // The number of offsets differs by SMU: four for SMU1, three for SMU2, one each
                // for SMU3, SMU4 and SMU6, none for SMU5.
                Assert.Equal("1E-13,2E-14,3E-15,4E-16;1.5E-13,2.5E-14,3.5E-15;5E-12;6E-12;;7E-12",
                    remote.Ask("CAL:ZERO:MEAS? 'SMU1';CAL:ZERO:MEAS? 'SMU2';CAL:ZERO:MEAS? 'SMU3';CAL:ZERO:MEAS? 'SMU4';CAL:ZERO:MEAS? 'SMU5';CAL:ZERO:MEAS? 'SMU6'"));
                // Turning full range off for SMU1 drops its fourth offset.
                Assert.Equal("1E-13,2E-14,3E-15", remote.Ask("CAL:ZERO:FULL 'SMU1',OFF;CAL:ZERO:MEAS? 'SMU1'"));
            }
        }

        [Fact]
        public void CommandsWaitForTheZeroCancelMeasurement()
        {
            using (Remote remote = Remote.Opened())
            {
                // TAG 'x' arrives while the measurement is still running and is refused, so TAG?
                // after *OPC? answers the empty tag.
                Assert.Equal("1;\"\"", remote.Ask("CAL:ZERO:MEAS;TAG 'x';*OPC?;TAG?"));
                Assert.Equal(Remote.Rc("SMU zero cancel is running."), remote.Error());
            }
        }

        [Fact]
        public void PlcIsClampedAndRoundedDownToASupportedStep()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("1", remote.Ask("CAL:ZERO:PLC? 'SMU1'"));
                // Worked values: 7 becomes 5, 0 becomes 1, 100 stays 100 and 99 becomes 50.
                Assert.Equal("5;1;100;50", remote.Ask("CAL:ZERO:PLC 'SMU1',7;CAL:ZERO:PLC? 'SMU1';CAL:ZERO:PLC 'SMU1',0;CAL:ZERO:PLC? 'SMU1';"
                    + "CAL:ZERO:PLC 'SMU1',100;CAL:ZERO:PLC? 'SMU1';CAL:ZERO:PLC 'SMU1',99;CAL:ZERO:PLC? 'SMU1'"));
            }
        }

        [Fact]
        public void FullRangeIsKeptOnlyWhereTheSmuHasIt()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("1;0", remote.Ask("CAL:ZERO:FULL? 'SMU1';CAL:ZERO:FULL 'SMU1',OFF;CAL:ZERO:FULL? 'SMU1'"));
                // SMU2 takes no full range: ON still reads back 0.
                Assert.Equal("0", remote.Ask("CAL:ZERO:FULL 'SMU2',ON;CAL:ZERO:FULL? 'SMU2'"));
            }
        }

        [Fact]
        public void StandbyIsSwitched()
        {
            using (Remote remote = Remote.Opened())
            {
                Assert.Equal("0;1;0", remote.Ask("STAND:STAT?;STAND:STAT ON;STAND:STAT?;STANDBY:STATE OFF;STAND:STAT?"));
            }
        }

        [Fact]
        public void UnitLayoutHasTenSlotsWithGapsAsZero()
        {
            using (Remote remote = new Remote())
            {
                // Eleven entries: the mainframe, then ten slots, with "0" for an empty one.
                Assert.Equal("\"MAINFRAME\",\"ASHR-SMU\",\"HR-SMU\",\"0\",\"MP-SMU\",\"HP-SMU\",\"0\",\"HC-SMU\",\"HV-SMU\",\"0\",\"CMU\"", remote.Ask("DIAG:UNIT?"));
            }
        }
    }
}
