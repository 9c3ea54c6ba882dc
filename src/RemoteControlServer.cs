/*
 * Builds a SCPI command tree over the instrument's UI-support objects and serves it through a
 * Socket488Server on a given port, logging start, stop and start failures. The constructor only
 * stores the port and creates the RemoteControlUISupport. Start then builds a status system, an
 * instrument identification, the tree and a parser, and only after all of that opens the server.
 * Each Compose helper adds one root subsystem, binding every node's command and query handlers and
 * data elements to members of the matching UI-support object. Stop disposes the server only if
 * Start got far enough to create it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Agilent.B1500.Nls;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    public class RemoteControlServer
    {
        /// <summary>
        /// Port number handed unchanged to the Socket488Server constructor in Start.
        /// </summary>
        private int port;

        /// <summary>
        /// Created once in the constructor; its Workspace, Bench, Result, Calibration, Standby and
        /// Diag members are what every tree node's handlers and parameters refer to.
        /// </summary>
        private RemoteControlUISupport ui;
        /// <summary>
        /// Stays null until the Socket488Server constructor in Start returns, which is how Stop
        /// tells whether there is anything to dispose.
        /// </summary>
        private Socket488Server server;

        /// <summary>
        /// No socket is opened here; listening begins only when Start is called.
        /// </summary>
        public RemoteControlServer(IServiceEntry entry, int port)
        {
            this.port = port;
            server = null;

            ui = new RemoteControlUISupport(entry);
        }

        // non-debug
        private void log( NlsMessage msg)
        {
            // A fresh writer is created for every message and closed in the finally block, so it
            // is released even when Write throws, while the exception itself still reaches the
            // caller.
            ILogWriter writer = (new LoggingServiceProvider()).CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(msg));
            }
            finally
            {
                writer.Close();
            }
        }

        private string buildMessageKey(string key)
        {
            // Composes a resource key from the namespace, class name, key and the NlsMessage type
            // name, e.g. "Start" gives
            // "Agilent.B1500.RemoteControl.RemoteControlServer.Start.NlsMessage".
            return typeof(RemoteControlServer).Namespace + "." + typeof(RemoteControlServer).Name + "." + key + "." + typeof(NlsMessage).Name;
        }

        /// <summary>
        /// Starts the RemoteControlServer.
        /// </summary>
        public void Start()
        {
            // Any exception from tree setup, logging or the server constructor is caught here, so
            // Start never throws to its caller; on failure the server field keeps its previous
            // value.
            try
            {   
                // The whole tree and parser are built before the start message is logged, so a
                // failure during composition skips that log entry and goes straight to the catch
                // block.
                ScpiParser parser = SetupTreeAndParser(ui);

                log(new NlsMessage(buildMessageKey("Start")));
              
                RemoteTracer.Inform("Starting Socket488 SCPI Server.");
                // Assigned last, so if this constructor throws the field is left untouched and a
                // later Stop will not try to dispose a half-built server.
                server = new Socket488Server(parser, port, 65536, false);
            }
            catch (Exception e)
            {
                // don't log stack trace
                log(new NlsMessage(buildMessageKey("ExceptionInStart"), e.Message));
                // The tracer receives the full exception object, while the log message above
                // carries only its Message text.
                RemoteTracer.Inform("[RemoteControlServer] Exception in Start:\n{0}\n", e);
                // logging exception shall not cause Session to crash
            }
        }

        /// <summary>
        /// Stops the RemoteControlServer.
        /// </summary>
        public void Stop()
        {
            // Protects against Stop being called before Start or after a Start that failed before
            // creating the server.
            if (server != null)
            {
                server.Dispose();

                log(new NlsMessage(buildMessageKey("Stop")));
                RemoteTracer.Inform("Socket488 SCPI Server stopped.");
            }
        }

        
        /// <summary>
        /// Calls to this method are removed by the compiler unless the DEBUG symbol is defined; it
        /// prints the tree's text form to the console.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DumpTree(ScpiParser parser)
        {
            Console.WriteLine(parser.Tree.ToString());
        }

        ///<summary>
        /// instantiate the scpi tree and the scpi parser
        /// </summary>
        private static ScpiParser SetupTreeAndParser(RemoteControlUISupport ui)
        {            
            // The status system is passed into the tree so both are created together before any
            // subsystem is added.
            ScpiStatusSystem statusSystem = new ScpiStatusSystem(true, true);
            // Identification is assembled from the assembly's product name, the local host name
            // (or "N/A" if lookup fails) and the assembly file version.
            ScpiTree tree = new ScpiTree(statusSystem, new InstrumentIdentification(
                GetProductName(), GetHostName(), GetProductVersion()));
            // The tree must be fully populated before the parser is created from it.
            ComposeScpiTree(tree, ui);
            return new ScpiParser(tree);
        }

        // fill tree with commands and queries
        private static void ComposeScpiTree(ScpiTree tree, RemoteControlUISupport ui)
        {
            // Each Compose helper receives only the UI-support member for its own subsystem, so
            // the helpers do not depend on one another.
            ComposeWorkspaceSubsystem(tree, ui.Workspace);
            ComposeBenchSubsystem(tree, ui.Bench);
            ComposeResultSubsystem(tree, ui.Result);  
            ComposeCalibrationSubsystem(tree, ui.Calibration);
            ComposeStandbySubsystem(tree, ui.Standby);
            ComposeDiagSubsystem(tree, ui.Diag);
        }

        private static void ComposeWorkspaceSubsystem(ScpiTree tree, WorkspaceUISupport ui)
        {
            // Node names follow the SCPI keyword convention: the uppercase part is the accepted
            // short form and square brackets mark a keyword that may be omitted.
            ScpiNode workspaceNode = tree.AddNodeToRoot("WORKspace");
            // The catalog list renders each element through an empty StringParameter and outputs
            // the whole list as quoted ASCII strings.
            ListParameter outputCatalogWords = new ListParameter(ui.WorkspaceNameList);
            outputCatalogWords.OutputParameter = new StringParameter(new StringDataElement(""));
            outputCatalogWords.OutputFormat = ListResponseFormat.QuotedAscii;

            // ScpiNode takes the node name, then a command, then a query; null in either slot
            // means that form is not offered, so CATalog is query-only.
            workspaceNode.AddChild(new ScpiNode("CATalog", null, new ScpiQuery(null, ui.WorkspaceNameListQuery, new ScpiParameter[] { outputCatalogWords })));

            // The OPEN command and the [SELected]:NAME query both wrap ui.WorkspaceName.
            workspaceNode.AddChild(new ScpiNode("OPEN", new ScpiCommand(new ScpiParameter[]{ new StringParameter(ui.WorkspaceName) }, ui.WorkspaceNameCommand), null));
            workspaceNode.AddChild(new ScpiNode("CLOSe", new ScpiCommand(new ScpiParameter[] { }, ui.CloseCommand), null));
            // STATe is query-only and reports the OpenOrNot member through an EnumParameter.
            workspaceNode.AddChild(new ScpiNode("STATe", null, new ScpiQuery(null, ui.OpenOrNotQuery, new ScpiParameter[] { new EnumParameter(ui.OpenOrNot) })));

            // The string overload of AddChild creates an empty intermediate node and returns it so
            // children can be attached beneath it.
            ScpiNode selectedWorkspaceNode = workspaceNode.AddChild("[SELected]");
            selectedWorkspaceNode.AddChild(new ScpiNode("NAME", null, 
                new ScpiQuery(null, ui.WorkspaceNameQuery, new ScpiParameter[] { new StringParameter(ui.WorkspaceName) })));
        }

        private static void ComposeDiagSubsystem(ScpiTree tree, DiagUISupport ui)
        {
            // DIAG offers a single query, UNIT, which returns the Unit list as quoted ASCII
            // strings.
            ScpiNode DIAGNode = tree.AddNodeToRoot("DIAG");
            ListParameter outputFreeCatalog = new ListParameter(ui.Unit);
            outputFreeCatalog.OutputParameter = new StringParameter(new StringDataElement(""));
            outputFreeCatalog.OutputFormat = ListResponseFormat.QuotedAscii;
            DIAGNode.AddChild(new ScpiNode("UNIT", null, new ScpiQuery(null, ui.UnitQuery, new ScpiParameter[] { outputFreeCatalog })));
        }

        private static void ComposeBenchSubsystem(ScpiTree tree, BenchUISupport ui)
        {
            // The bench root keyword is bracketed and therefore optional, so its children can be
            // addressed without the BENCh prefix.
            ScpiNode benchNode = tree.AddNodeToRoot("[BENCh]");

            // TYPE is command-only; the fixture type is set through an EnumParameter and cannot be
            // queried here.
            benchNode.AddChild(new ScpiNode("TYPE",
                new ScpiCommand(new ScpiParameter[]{
                        new EnumParameter(ui.FixtureType) 
                   }, ui.FixtureTypeCommand), null));

            ScpiNode presetNode = benchNode.AddChild("PRESet");
            ListParameter outputFreeCatalog = new ListParameter(ui.Preset.PresetNameList);
            outputFreeCatalog.OutputParameter = new StringParameter(new StringDataElement(""));
            outputFreeCatalog.OutputFormat = ListResponseFormat.QuotedAscii;
            presetNode.AddChild(new ScpiNode("CATalog", null,
                new ScpiQuery(null, ui.Preset.PresetNameListQuery, new ScpiParameter[] { outputFreeCatalog })));
            presetNode.AddChild(new ScpiNode("OPEN", new ScpiCommand(new ScpiParameter[]{ new StringParameter(ui.Preset.PresetName) }, ui.Preset.PresetNameCommand), null));
            
            
            // [SELected]:NAME reports the same PresetName member that PRESet:OPEN sets.
            ScpiNode currentPresetNode = presetNode.AddChild("[SELected]");
            currentPresetNode.AddChild(new ScpiNode("NAME", null,
                new ScpiQuery(null, ui.Preset.PresetNameQuery, new ScpiParameter[]{ new StringParameter(ui.Preset.PresetName) })));

            ScpiNode currentTestSetupNode = presetNode.AddChild("SETup");
            ListParameter outputTestSetups = new ListParameter(ui.Preset.TestSetupNameList);
            outputTestSetups.OutputParameter = new StringParameter(new StringDataElement(""));
            outputTestSetups.OutputFormat = ListResponseFormat.QuotedAscii;
            // Unlike the preset and workspace catalogs, this list sets EmptyListResponseEnabled to
            // true, so a response is produced even when no test setups exist.
            outputTestSetups.EmptyListResponseEnabled = true;
            currentTestSetupNode.AddChild(new ScpiNode("CATalog", null,
                new ScpiQuery(null, ui.Preset.TestSetupNameListQuery, new ScpiParameter[] { outputTestSetups })));
            currentTestSetupNode.AddChild(new ScpiNode("SELect", new ScpiCommand(new ScpiParameter[] { new StringParameter(ui.Preset.TestSetupName) }, ui.Preset.TestSetupNameCommand), null));

            // APPlication mirrors the SETup pattern: a catalog that also allows an empty list,
            // plus a SELect command that takes a name.
            ScpiNode appTestDefinitionNode = benchNode.AddChild("APPlication");
            ListParameter appTestDefinitionNameList = new ListParameter(ui.Application.AppTestDefList);
            appTestDefinitionNameList.OutputParameter = new StringParameter(new StringDataElement(""));
            appTestDefinitionNameList.OutputFormat = ListResponseFormat.QuotedAscii;
            appTestDefinitionNameList.EmptyListResponseEnabled = true;
            appTestDefinitionNode.AddChild(new ScpiNode("CATalog", null, 
                new ScpiQuery(null, ui.Application.AppTestDefListQuery, new ScpiParameter[] { appTestDefinitionNameList })));
            appTestDefinitionNode.AddChild(new ScpiNode("SELect", new ScpiCommand(new ScpiParameter[] { new StringParameter(ui.Application.AppTestDef) }, ui.Application.AppTestDefCommand), null));

            //bench.load.[setup]#<mididum-wa data>[<terminator>]#
            ScpiNode loadNode = benchNode.AddChild("LOAD");
            // Block input is enabled so the test-setup content can be sent as a SCPI block rather
            // than as an ASCII list.
            ListParameter testSetupLoadContent = new ListParameter(ui.Load.TestSetupContent);
            testSetupLoadContent.EnableBlockInput = true;
            loadNode.AddChild(new ScpiNode("[SETup]", new ScpiCommand(new ScpiParameter[]{ testSetupLoadContent }, ui.Load.TestSetupContentCommand), null));

            ScpiNode selectedSetupNode = benchNode.AddChild("[SELected]");
            selectedSetupNode.AddChild(new ScpiNode("NAME", 
                new ScpiCommand(new ScpiParameter[]{new StringParameter(ui.Setup.SetupName)}, ui.Setup.SetupNameCommand),
                new ScpiQuery(null, ui.Setup.SetupNameQuery, new ScpiParameter[] { new StringParameter(ui.Setup.SetupName) })));
            // The command form takes a parameter name and a string value; the query form takes
            // only the name and returns the value, and both forms share the same ParameterName and
            // StringParameterValue members.
            selectedSetupNode.AddChild(new ScpiNode("STRing", 
                new ScpiCommand(new ScpiParameter[]{new StringParameter(ui.Setup.ParameterName), 
                                                    new StringParameter(ui.Setup.StringParameterValue)}, ui.Setup.StringParameterCommand),
                new ScpiQuery(new ScpiParameter[]{new StringParameter(ui.Setup.ParameterName)}, ui.Setup.StringParameterQuery, new ScpiParameter[] { new StringParameter(ui.Setup.StringParameterValue) })));
            // Same shape as STRing, but the value travels through ScpiNumericParameter bound to
            // NumberParameterValue.
            selectedSetupNode.AddChild(new ScpiNode("NUMBer", 
                new ScpiCommand(new ScpiParameter[]{new StringParameter(ui.Setup.ParameterName), 
                                                    new ScpiNumericParameter(ui.Setup.NumberParameterValue)}, ui.Setup.NumberParameterCommand),
                new ScpiQuery(new ScpiParameter[]{new StringParameter(ui.Setup.ParameterName)}, ui.Setup.NumberParameterQuery, new ScpiParameter[] { new ScpiNumericParameter(ui.Setup.NumberParameterValue) })));

            ScpiNode runNode = selectedSetupNode.AddChild("RUN");
            // The command form runs a single measurement, while the query form uses the separate
            // SingleMeasurementAndWaitCommand handler and replies with the integer
            // OperationComplete value.
            runNode.AddChild(new ScpiNode("[SINGle]",
                new ScpiCommand(new ScpiParameter[]{},                                                     
                                 ui.Execution.SingleMeasurementCommand), 
                new ScpiQuery(new ScpiParameter[]{},
                                 ui.Execution.SingleMeasurementAndWaitCommand,
                                 new ScpiParameter[]{ new ScpiNumericParameter<int>(ui.Execution.OperationComplete) })));
            // ABORt is command-only and takes no parameters.
            selectedSetupNode.AddChild(new ScpiNode("ABORt",
                new ScpiCommand(new ScpiParameter[]{}, 
                                 ui.Execution.AbortMeasurementCommand), null));

            // bench.tag#<string>[<newline>]#
            benchNode.AddChild(new ScpiNode("TAG", 
                new ScpiCommand(new ScpiParameter[]{new StringParameter(ui.Execution.Tag)}, ui.Execution.TagCommand),
                 new ScpiQuery(null, ui.Execution.TagQuery,
                 new ScpiParameter[]{new StringParameter(ui.Execution.Tag)})));
            
            // This AddChild overload returns the node it was given, which lets RESet be attached
            // as a child of COUNt while COUNt itself keeps both a command and a query.
            ScpiNode measCountNode = benchNode.AddChild(new ScpiNode("COUNt", 
                new ScpiCommand(new ScpiParameter[]{ new ScpiNumericParameter<int>(ui.Execution.Count) }, 
                                ui.Execution.CountCommand),
                new ScpiQuery(null, ui.Execution.CountQuery, 
                              new ScpiParameter[]{ new ScpiNumericParameter<int>(ui.Execution.Count) })));
            measCountNode.AddChild(new ScpiNode("RESet",
                new ScpiCommand(new ScpiParameter[]{}, 
                                ui.Execution.ResetCountCommand), null));
        }

        private static void ComposeResultSubsystem(ScpiTree tree, ResultUISupport ui)
        {
            ScpiNode resultNode = tree.AddNodeToRoot("RESult");

            // These nodes receive a parameter directly instead of a command/query pair; FORMat
            // binds DataFormat as an enum and its child ESCape binds EscapeFormat as a boolean.
            ScpiNode outputFormatNode = resultNode.AddChild("FORMat", new EnumParameter(ui.DataFormat));
            outputFormatNode.AddChild("ESCape", new BoolParameter(ui.EscapeFormat));

            ScpiNode fetchResultNode = resultNode.AddChild("FETch");
            //Catalog: <block>,<float-list>,<float-list>[.....]
            ListParameter queryResults = new ListParameter(ui.ResultContent);
            // support bin-block only
            queryResults.BlockElementType = typeof(byte);            
            // Results are sent only as a binary block whose elements are bytes.
            queryResults.OutputFormat = ListResponseFormat.Block;

            ScpiNode latestResultNode = fetchResultNode.AddChild("[LATest]", null, 
                 new ScpiQuery(null, ui.SingleResultQuery, new ScpiParameter[] { queryResults }));
            // SIBLings reuses the same ListParameter instance as [LATest], so both queries reply
            // from ResultContent in the same block format and differ only in their handler.
            latestResultNode.AddChild("SIBLings", null,
                new ScpiQuery(null, ui.BundledResultsQuery, new ScpiParameter[] { queryResults }));

            ScpiNode resultRecycleNode = resultNode.AddChild("RECycle");
            // RECycle offers two parameterless commands: [LATest] (optional keyword) and ALL.
            resultRecycleNode.AddChild(new ScpiNode("[LATest]", new ScpiCommand(new ScpiParameter[] { }, ui.RecycleLatestCommand), null));
            resultRecycleNode.AddChild(new ScpiNode("ALL", new ScpiCommand(new ScpiParameter[] { }, ui.RecycleAllCommand), null));
        }

        private static void ComposeCalibrationSubsystem(ScpiTree tree, CalibrationUISupport ui)
        {
            ScpiNode calibrationNode = tree.AddNodeToRoot("CALibration");

            // [SMU] is optional, so the ZERO subtree below can be reached directly under
            // CALibration.
            ScpiNode smuNode = calibrationNode.AddChild("[SMU]");

            ScpiNode zeroNode = smuNode.AddChild("ZERO");

            // specify under which context an input and output parameter are allowed
            // command: ASCII only, output empty, implemented for queries too
            // queries further:  optional Blockdata, outputformat,  
            // default parameter values input-> null output -> "" (empty)
            ListParameter effectiveSmus = new ListParameter(ui.SmuZero.EffectiveSmuList);
            // The list accepts comma-separated ASCII input but rejects block input, and each
            // element is parsed and rendered through an empty StringParameter.
            effectiveSmus.EnableAsciiListInput = true;
            effectiveSmus.EnableBlockInput = false;
                
            effectiveSmus.InputParameter = new StringParameter(new StringDataElement(""));
            effectiveSmus.OutputParameter = new StringParameter(new StringDataElement(""));
            effectiveSmus.OutputFormat = ListResponseFormat.QuotedAscii;
            // The same effectiveSmus object is used as the command's input and the query's output,
            // and an empty list is still answered.
            effectiveSmus.EmptyListResponseEnabled = true;

            ScpiNode zeroOnNode = zeroNode.AddChild(new ScpiNode("[ON]",
                new ScpiCommand(new ScpiParameter[] { effectiveSmus }, 
                                                      ui.SmuZero.EffectiveSmuListCommand), 
                new ScpiQuery(new ScpiParameter[] {}, 
                                                      ui.SmuZero.EffectiveSmuListQuery, 
                                                      new ScpiParameter[] { effectiveSmus })));
            // ON:ALL enables every SMU, and the OFF:ALL command below disables every SMU; neither
            // takes parameters.
            zeroOnNode.AddChild(new ScpiNode("ALL",
                new ScpiCommand(new ScpiParameter[] { }, ui.SmuZero.EnableAllSmusCommand), null));

            ScpiNode zeroOffNode = zeroNode.AddChild("OFF");
            zeroOffNode.AddChild(new ScpiNode("ALL",
                new ScpiCommand(new ScpiParameter[] { }, ui.SmuZero.DisableAllSmusCommand), null));

            // STATe is query-only and answers with the ZeroCancelState boolean.
            zeroNode.AddChild(new ScpiNode("STATe", null, 
                new ScpiQuery(new ScpiParameter[] {  }, ui.SmuZero.ZeroCancelStateQuery, new ScpiParameter[] { new BoolParameter(ui.SmuZero.ZeroCancelState) })));

            //bench.calibration.[smu].measure.current? <smu_name>
            ScpiNode measureNode = zeroNode.AddChild("MEASure");
            
            ListParameter measuredCurrents = new ListParameter(ui.SmuZero.CurrentList);
            // Each measured current is rendered through a DoubleDataElement with an initial value
            // of 0.0 and AccuracyFactory.Relative(6).
            measuredCurrents.OutputParameter = new ScpiNumericParameter(new DoubleDataElement(0.0, AccuracyFactory.Relative(6)));
            measuredCurrents.OutputFormat = ListResponseFormat.QuotedAscii;
            measuredCurrents.EmptyListResponseEnabled = true;
            // The command form starts a measurement with no arguments, while the query form takes
            // an SMU name and returns the measured current list as quoted ASCII.
            measureNode.AddChild(new ScpiNode("[CURRent]", new ScpiCommand(new ScpiParameter[] { }, ui.SmuZero.MeasureCommand), new ScpiQuery(new ScpiParameter[] { new StringParameter(ui.SmuZero.SmuName) }, ui.SmuZero.MeasureQuery, new ScpiParameter[] { measuredCurrents })));

            // note: the command does not contain the measure, as e.g. the sample meas.current command
            zeroNode.AddChild(new ScpiNode("PLC", new ScpiCommand(new ScpiParameter[] { new StringParameter(ui.SmuZero.SmuName), new ScpiNumericParameter<int>(ui.SmuZero.PlcCount) },
                ui.SmuZero.PlcCountCommand),
                new ScpiQuery(new ScpiParameter[] { new StringParameter(ui.SmuZero.SmuName) },
                ui.SmuZero.PlcCountQuery, new ScpiParameter[] { new ScpiNumericParameter<int>(ui.SmuZero.PlcCount) })));
            // Like PLC, FULLrange is keyed by SMU name: the command takes the name plus a boolean,
            // and the query takes the name and returns the boolean.
            zeroNode.AddChild(new ScpiNode("FULLrange", new ScpiCommand(new ScpiParameter[] { new StringParameter(ui.SmuZero.SmuName), new BoolParameter(ui.SmuZero.FullRange) },
                ui.SmuZero.FullRangeCommand),
                new ScpiQuery(new ScpiParameter[] { new StringParameter(ui.SmuZero.SmuName)}, 
                              ui.SmuZero.FullRangeQuery, 
                              new ScpiParameter[] { new BoolParameter(ui.SmuZero.FullRange)})));
        }

        private static void ComposeStandbySubsystem(ScpiTree tree, StandbyChannelUISupport ui)
        {
            ScpiNode standbyNode = tree.AddNodeToRoot("STANDby");

            // STATe sets and reads the same StandbyState boolean through separate command and
            // query handlers.
            standbyNode.AddChild(new ScpiNode("STATe",
                new ScpiCommand(new ScpiParameter[] { new BoolParameter(ui.StandbyState) },
                    ui.StandbyStateCommand), 
                new ScpiQuery(new ScpiParameter[] {}, ui.StandbyStateQuery, new ScpiParameter[] { new BoolParameter(ui.StandbyState) })));
        }
                
         private static string GetProductVersion()
        {
            FileVersionInfo fileVersionInfo  = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            return String.Format("{0:0}.{1:0}.{2:0}.{3:0}",
                fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
        }


        /// <summary>
        /// Read product name from Assembly. 
        /// </summary>
        private static String GetProductName()
        {
            // Relies on the executing assembly carrying an AssemblyProductAttribute, since the
            // result is used without a null check.
            AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)
                Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));

            return productAttribute.Product;            
        }

        /// <summary>
        /// Read host name of the local computer.
        /// </summary>
        private static String GetHostName()
        {
            try
            {
                // Any exception from the DNS host-name lookup is swallowed and "N/A" is returned,
                // so building the identification never fails because of name resolution.
                return Dns.GetHostName();
            }
            catch
            {
                return "N/A";
            }
        }
    }
}
