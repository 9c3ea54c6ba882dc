/*
 * Groups the remote-control UI support objects for workspace, bench, result, calibration, standby
 * channel and diagnostics into one holder. Each object is built from the same service entry, so
 * all of them work against the same session services.
 */
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Scpi;

using Agilent.B1500.Nls;
using Agilent.B1500.Session;
using Agilent.B1500.Session.ServiceInterface;

using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;

using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    public class RemoteControlUISupport
    {
        public readonly WorkspaceUISupport Workspace;
        public readonly BenchUISupport Bench;
        public readonly ResultUISupport Result;
        public readonly CalibrationUISupport Calibration;
        public readonly StandbyChannelUISupport Standby;
        public readonly DiagUISupport Diag;

        /// <summary>
        /// All six parts receive the same entry and none is created lazily, so every field is set
        /// once the constructor returns.
        /// </summary>
        public RemoteControlUISupport(IServiceEntry entry)
        {
            Workspace = new WorkspaceUISupport(entry);
            Bench = new BenchUISupport(entry);
            Result = new ResultUISupport(entry);
            Calibration = new CalibrationUISupport(entry);
            Standby = new StandbyChannelUISupport(entry);
            Diag = new DiagUISupport(entry);
        }
    }
}
