/*
 * Serves remote queries and commands over the stored test records. Two queries export either the
 * most recent preserved record or the group bundled around it, and two commands release records so
 * that they can be discarded. The DataFormat and EscapeFormat settings pick the query output form,
 * and the exported text goes into ResultContent as UTF-8 bytes. Every handler runs inside
 * ExecuteServiceCallWithLock and first asserts that the workspace is ready and the system idle.
 * XTR export streams into memory, while text export goes through a temporary file whose extension
 * the exporter chooses.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Ports;

using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using UIAdapters = Agilent.Cdf.Api.UI.UIAdapters;

using Agilent.B1500.Nls;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Session;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    public class ResultUISupport : UISupportBase
    {
        public readonly EnumDataElement DataFormat;
        public readonly BooleanDataElement EscapeFormat;
        public readonly ListDataElement ResultContent;
        public readonly UIAdapters.QueryUIAction SingleResultQuery;
        public readonly UIAdapters.QueryUIAction BundledResultsQuery;
        public readonly UIAdapters.CommandUIAction RecycleLatestCommand;
        public readonly UIAdapters.CommandUIAction RecycleAllCommand;

        /// <summary>
        /// Both queries bind to this signature and register DataFormat and EscapeFormat as their
        /// settings.
        /// </summary>
        public delegate ListValue ContentsQueryHandler(FormatType format, bool escape);

        public ResultUISupport(IServiceEntry entry) : base(entry)
        {
            DataFormat = new EnumDataElement(FormatType.TEXT);
            EscapeFormat = new BooleanDataElement(false);
            // Holds an empty byte list until a query fills it.
            ResultContent = new ListDataElement(new ListValue(new Byte[] {}));

            SingleResultQuery = new UIAdapters.QueryUIAction(
                new ContentsQueryHandler(QueryLatestResult),
                ResultContent,
                new IScpiSetting[] { DataFormat, EscapeFormat });

            BundledResultsQuery = new UIAdapters.QueryUIAction(
                new ContentsQueryHandler(QueryLatestResultGroup),
                ResultContent,
                new IScpiSetting[] {DataFormat, EscapeFormat});

            RecycleLatestCommand = new UIAdapters.CommandUIAction(new InvokeHandler(RecycleLatestResultGroup), null, null);
            RecycleAllCommand    = new UIAdapters.CommandUIAction(new InvokeHandler(RecycleAllResults), null, null);
        }

        #region Support Procedures
        private ListValue QueryLatestResult(FormatType format, bool escape)
        {
            return (ListValue)ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();

                ITestRecord[] records = GetLatestRecord();
                // With no preserved record there is nothing to report, so the query fails with an
                // instrument error instead of returning empty content.
                if (records == null) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.NoTestResultExist); }

                string result = Export(records, format);
                if (escape) { result = Escape(result); }

                return new ListValue(Encoding.UTF8.GetBytes(result));
            });
        }

        private ListValue QueryLatestResultGroup(FormatType format, bool escape)
        {
            return (ListValue)ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();

                ITestRecord[] records = GetLatestRecordGroup();
                if (records == null) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.NoTestResultExist); }

                string result = Export(records, format);
                if (escape) { result = Escape(result); }

                return new ListValue(Encoding.UTF8.GetBytes(result));
            });
        }

        private void RecycleLatestResultGroup()
        {
            ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();

                ITestRecord[] records = GetLatestRecordGroup();
                // With no preserved record this command simply succeeds without changing anything,
                // unlike the queries, which raise an error.
                if (records == null) return null;
                RecycleRecords(records);
                return null;
            });
        }

        private void RecycleAllResults()
        {
            ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();
                RecycleRecords(GetAllRecords());
                return null;
            });
        }

        /// <summary>
        /// Each record is first marked as not preserved and written back through Modify, and only
        /// after that is DiscardToGrace called on the store.
        /// </summary>
        private void RecycleRecords(ITestRecord[] records)
        {
            foreach (ITestRecord record in records) { record.Preserved = false; }
            Records.Modify(records);
            Records.DiscardToGrace();
        }

        private ITestRecord[] GetAllRecords() { return Records.GetRange(0, Records.Count); }
        private ITestRecord[] GetLatestRecord()
        {
            // Scans from index 0 one record at a time and returns a one-element array holding the
            // first record whose Preserved flag is set, or null when no record has it.
            for (int i = 0; i < Records.Count; ++ i)
            {
                ITestRecord[] records = Records.GetRange(i, 1);
                if (records.Length > 0 && records[0].Preserved) { return records; }
            }
            return null;
        }

        private ITestRecord[] GetLatestRecordGroup()
        {
            ITestRecord[] records = GetLatestRecord();
            if (records == null) { return null; }

            // Bundling runs only over the records that pass the store's recalled filter, not over
            // the whole store.
            ITestRecordFilter filter = Records.RecallFilter();
            ITestRecord[] all = filter.Filter(GetAllRecords());

            TestRecordBundler bundler = new TestRecordBundler(all);
            // Collects the records that belong with the latest one under the SubSiteSub1CondGroup
            // scope; each of them is then flagged as manually selected before being returned.
            records = bundler.Bundle(records, TestRecordBundler.Scopes.SubSiteSub1CondGroup);

            foreach (ITestRecord record in records) { record.IsSelectedManually = true; }
            return records;
        }

        private string Export(ITestRecord[] records, FormatType format)
        {
            switch (format)
            {
                case FormatType.XTR:    return ExportAsXtr(records);
                case FormatType.TEXT:   return ExportAsText(records);
                // Any value other than the two defined formats is rejected.
                default:                throw new InvalidOperationException("Unknown FormatType");
            }
        }

        private string ExportAsXtr(ITestRecord[] records)
        {
            using (PackageTransporter xtr = Records.Export(records))
            using (MemoryStream buffer = new MemoryStream())
            {
                xtr.StoreTo(buffer);
                // GetBuffer exposes the whole internal array, which can be longer than what was
                // written, so only buffer.Length bytes are decoded before surrounding whitespace
                // is trimmed.
                return Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length).Trim();
            }
        }

        private string ExportAsText(ITestRecord[] records)
        {
            // The file extension of output can't be specified.
            // Thus, a trick is to do a probe on each possible extensions.
            // This creates an empty .tmp file; the exporter writes beside it with its own
            // extension.
            string template = Path.GetTempFileName();	// The created file has extension ".tmp".
            // The extensions are probed in the order .csv, .prn, .txt. The first file found is
            // read, deleted and returned, and if none exists the export is reported as failed.
            string[] files = new string[] {
                template + ".csv",
                template + ".prn",
                template + ".txt",
            };

            // The outer finally removes the empty .tmp template whatever happens and ignores any
            // deletion error.
            try
            {
                Records.Export(records, template);
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        // The inner finally deletes the output file even when reading it throws,
                        // and deletion errors are ignored.
                        try { using (StreamReader sr = new StreamReader(file, Encoding.UTF8)) { return sr.ReadToEnd().Trim(); } }
                        finally { try { File.Delete(file); } catch {} }
                    }
                }
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.TextExportFails);
            }
            finally { try { if (File.Exists(template)) { File.Delete(template); } } catch {} }
        }

        /// <summary>
        /// Turns each carriage return and line feed into the two-character text backslash-r or
        /// backslash-n, so the content travels as a single line; a CR LF pair between two lines
        /// becomes four visible characters.
        /// </summary>
        private static string Escape(string content) { return content.Replace("\r", "\\r").Replace("\n", "\\n").Trim(); }
        #endregion

        #region Helper Data Types
        public enum FormatType { TEXT, XTR }
        #endregion
    }
}
