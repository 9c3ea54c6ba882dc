/*
 * Calibration remote-control node whose only child is the SMU zero-cancel support, created on the
 * same service entry as its parent.
 */
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;

namespace Agilent.B1500.RemoteControl
{
    public abstract class CalibrationUISupportBase : UISupportBase
    {
        public CalibrationUISupportBase(IServiceEntry entry)
            : base(entry)
        {
        }
    }

    public class CalibrationUISupport : CalibrationUISupportBase
    {
        public readonly SmuZeroCancelUISupport SmuZero;

        public CalibrationUISupport(IServiceEntry entry)
            : base(entry)
        {
            this.SmuZero = new SmuZeroCancelUISupport(entry);
        }
    }
}
