/*
 * Exposes remote-control query and command actions for presets and for the test setups inside the
 * effective preset. Each public action pairs a handler method with the data element it reads or
 * fills. The presets come from OnhandSetups, and the test-setup list is read from the effective
 * preset's sequence, so selecting a preset changes which test setup names can be listed or
 * selected afterwards. Selection compares names by exact string equality, and an unmatched name
 * throws InstrumentException.
 */
using System.Collections.Generic;

using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    /// <summary>
    /// The handlers run inside the base class's ExecuteServiceCall or ExecuteServiceCallWithLock,
    /// and the commands also call AssertIdle.
    /// </summary>
    public class PresetUISupport : BenchUISupportBase
    {
        // Preset
        public readonly ListDataElement PresetNameList;
        /// <summary>
        /// Running this action calls QueryPresetNameList, whose result belongs with PresetNameList.
        /// </summary>
        public readonly QueryUIAction PresetNameListQuery;
        public readonly StringDataElement PresetName;
        public readonly CommandUIAction PresetNameCommand;
        public readonly QueryUIAction PresetNameQuery;

        // TestSetup
        public readonly ListDataElement TestSetupNameList;
        public readonly QueryUIAction TestSetupNameListQuery;
        public readonly StringDataElement TestSetupName;
        public readonly CommandUIAction TestSetupNameCommand;
        public readonly QueryUIAction TestSetupNameQuery;

        public PresetUISupport(IServiceEntry entry)
            : base(entry)
        {
            // Preset
            PresetNameList = new ListDataElement(new ListValue(new string[0]));
            PresetNameListQuery = new QueryUIAction(
                new ListValueQueryHandler(QueryPresetNameList),
                PresetNameList);
            PresetName = new StringDataElement("");
            PresetNameCommand = new CommandUIAction(new StringSetterHandler(SelectPresetName), null, PresetName);
            PresetNameQuery = new QueryUIAction(
                new StringQueryHandler(QueryPresetName),
                PresetName);

            // TestSetup
            TestSetupNameList = new ListDataElement(new ListValue(new string[0]));
            TestSetupNameListQuery = new QueryUIAction(
                new ListValueQueryHandler(QueryTestSetupNameList),
                TestSetupNameList);
            TestSetupName = new StringDataElement("");
            TestSetupNameCommand = new CommandUIAction(new StringSetterHandler(SelectTestSetupName), null, TestSetupName);
        }

        private ListValue QueryPresetNameList()
        {
            // The object returned by ExecuteServiceCall is cast back to the ListValue built by the
            // delegate.
            return (ListValue)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                List<string> rval = new List<string>();
                // Names are added in Enumerate order, and duplicate names are kept as-is.
                foreach (IOnhandSetupList onhandSetupList in OnhandSetups.Enumerate())
                {
                    rval.Add(onhandSetupList.Name);
                }
                return new ListValue(rval.ToArray());
            }
            );
        }

        private void SelectPresetName(string name)
        {
            ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();
                // This is a linear search, so if names repeat, the first list in enumeration order
                // becomes effective.
                foreach (IOnhandSetupList onhandSetupList in OnhandSetups.Enumerate())
                {
                    if (name == onhandSetupList.Name)
                    {
                        OnhandSetups.EffectiveList = onhandSetupList;
                        // After EffectiveList is reassigned, the effective-list change asserter
                        // and syncer are passed to SynchronizeEvent together.
                        SynchronizeEvent(OnhandSetups.EffectiveListChangeAsserter, OnhandSetups.EffectiveListChangeSyncer);
                        // The null only ends the delegate, since SelectPresetName returns nothing.
                        return null;
                    }
                }
                // This is reached only when no enumerated list has exactly this name, for example
                // a name that differs only in case.
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.PresetNotFound, name);
            }
            );
        }

        private string QueryPresetName()
        {
            return (string)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                // The name is read live from EffectiveList, not from the PresetName element.
                return OnhandSetups.EffectiveList.Name;
            }
            );
        }

        private ListValue QueryTestSetupNameList()
        {
            return (ListValue)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                List<string> rval = new List<string>();
                // Because the names come from the effective list's sequence, this result follows
                // the last preset selection.
                ITestSetupSequence testSetups = OnhandSetups.EffectiveList.Sequence;
                for (int i = 0; i < testSetups.Count; i++)
                {
                    // Entries are profile names in sequence index order, from 0 to Count - 1.
                    rval.Add(testSetups[i].Profile.Name);
                }
                return new ListValue(rval.ToArray());
            }
            );
        }

        private void SelectTestSetupName(string name)
        {
            ExecuteServiceCallWithLock(delegate
            {
                AssertWorkspaceReady();
                AssertIdle();
                ITestSetupSequence testSetups = OnhandSetups.EffectiveList.Sequence;
                for (int i = 0; i < testSetups.Count; i++)
                {
                    // The first index whose profile name matches wins.
                    if (testSetups[i].Profile.Name == name)
                    {
                        Bench.Recall(testSetups[i]);
                        // Bench.Recall runs first, and then the working-test-setup change asserter
                        // and syncer are passed to SynchronizeEvent.
                        SynchronizeEvent(Fixtures.WorkingTestSetupChangeAsserter, Fixtures.WorkingTestSetupChangeSyncer);
                        return null;
                    }
                }
                // This uses a different message resource than the preset-not-found error.
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.PresetSetupNotFound, name);
            }
            );
        }
    }
}
