/*
 * Loads a test setup sent as a byte block. Bytes before the first 0x3c byte are dropped, and the
 * rest is wrapped in a memory stream and a package transporter. It is then imported as the working
 * test setup under the bench lock. Afterwards the setup change is signalled and acknowledged.
 */
using System;
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using System.IO;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.B1500.RemoteControl
{
    public class LoadUISupport : BenchUISupportBase
    {
        public readonly ListDataElement TestSetupContent;
        public CommandUIAction TestSetupContentCommand;

        public LoadUISupport(IServiceEntry entry)
            : base(entry)
        {
            this.TestSetupContent = new ListDataElement(new ListValue(new byte[0]));

            this.TestSetupContentCommand = new CommandUIAction((ListValueSetterHandler)this.LoadTestSetupContent, null, this.TestSetupContent);
        }

        void LoadTestSetupContent(ListValue content)
        {
            this.ExecuteServiceCallWithLock(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertIdle();

                // The cast requires the list to hold bytes; both streams are disposed whether the
                // import returns or throws.
                using (MemoryStream ms = new MemoryStream(LoadUISupport.StripBom((byte[])content.ToArray())))
                using (PackageTransporter transporter = new PackageTransporter(ms))
                {
                    this.Fixtures.ImportWorkingTestSetup(transporter);
                }

                this.SynchronizeEvent(Fixtures.WorkingTestSetupChangeAsserter, Fixtures.WorkingTestSetupChangeSyncer);
                return null;
            });
        }

        static byte[] StripBom(byte[] content)
        {
            int offset = Array.IndexOf(content, (byte)0x3c);
            // An offset of -1 (byte absent) or 0 (already first) returns the same array; for
            // example, length 10 with the byte at index 3 yields a new 7-byte array.
            if (offset <= 0)
            {
                return content;
            }
            byte[] ret = new byte[content.Length - offset];
            Array.Copy(content, offset, ret, 0, ret.Length);
            return ret;
        }
    }
}
