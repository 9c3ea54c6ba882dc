/*
 * Exposes application-test definitions to remote control. A query lists the name of every
 * descriptor in the application-test catalog. A command picks one definition by name and makes it
 * the working fixture. Both handlers run inside the base class's service-call wrapper, so any
 * failure reaches the caller as an instrument exception. The selecting command also holds the
 * bench lock, and it waits until the working-setup change has been acknowledged before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using InstrumentException = Agilent.Cdf.Api.InstrumentException;
using Agilent.B1500.Test.Bench.ServiceInterface;
using ListValue = Agilent.Cdf.Api.UI.ListValue;
using Exception = System.Exception;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.B1500.RemoteControl
{
    public class ApplicationUISupport : BenchUISupportBase
    {
        public readonly ListDataElement AppTestDefList;
        public readonly QueryUIAction AppTestDefListQuery;
        public readonly StringDataElement AppTestDef;
        public readonly CommandUIAction AppTestDefCommand;

        public ApplicationUISupport(IServiceEntry entry)
            : base(entry)
        {
            // Starts as an empty list; the query action is bound to this element.
            this.AppTestDefList = new ListDataElement(new ListValue(new string[0]));
            this.AppTestDefListQuery = new QueryUIAction((ListValueQueryHandler)this.QueryAppTestDefList, this.AppTestDefList);
            this.AppTestDef = new StringDataElement("");
            this.AppTestDefCommand = new CommandUIAction((StringSetterHandler)this.SelectAppTestDef, null, this.AppTestDef);
        }

        ListValue QueryAppTestDefList()
        {
            return (ListValue)this.ExecuteServiceCall(delegate
            {
                this.AssertWorkspaceReady();

                List<string> list = new List<string>();
                // Names keep the order in which the catalog yields descriptors, and an empty
                // catalog gives an empty list.
                foreach (IApplicationTestDescriptor descriptor in this.Fixtures.ApplicationTest.Catalog.Uncategorize())
                {
                    list.Add(descriptor.Name);
                }
                return new ListValue(list.ToArray());
            });
        }

        void SelectAppTestDef(string name)
        {
            this.ExecuteServiceCallWithLock(delegate
            {
                this.AssertWorkspaceReady();
                this.AssertIdle();

                foreach (IApplicationTestDescriptor descriptor in this.Fixtures.ApplicationTest.Catalog.Uncategorize())
                {
                    // Matching is exact, case-sensitive string equality, and the first descriptor
                    // with that name wins.
                    if (descriptor.Name == name)
                    {
                        // The fixture is set up before it becomes the working one, and only then
                        // is the change signalled and acknowledged, so the listener sees the new
                        // setup.
                        this.Fixtures.ApplicationTest.SetUp(descriptor);
                        this.Fixtures.Working = this.Fixtures.ApplicationTest;
                        this.SynchronizeEvent(Fixtures.WorkingTestSetupChangeAsserter, Fixtures.WorkingTestSetupChangeSyncer);
                        return null;
                    }
                }
                // Reached only when no descriptor matched; the requested name is passed into the
                // error message.
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.ApplicationDefinitionNotFound, name);
            });
        }
    }
}
