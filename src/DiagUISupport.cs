/*
 * Answers the unit-configuration query with the base class's per-slot model list, wrapped as a
 * list value. The query checks neither workspace readiness nor an idle console, and it runs inside
 * the service-call wrapper so errors become instrument exceptions.
 */
using System;
using System.Linq;
using IServiceEntry = Agilent.B1500.Session.ServiceInterface.IServiceEntry;
using InstrumentException = Agilent.Cdf.Api.InstrumentException;
using Agilent.B1500.Test.Bench.ServiceInterface;
using ListValue = Agilent.Cdf.Api.UI.ListValue;
using Exception = System.Exception;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.B1500.RemoteControl
{
    public class DiagUISupport : UISupportBase
    {
        public readonly ListDataElement Unit;
        public readonly QueryUIAction UnitQuery;

        public DiagUISupport(IServiceEntry entry)
            : base(entry)
        {
            this.Unit = new ListDataElement(new ListValue(new string[0]));
            this.UnitQuery = new QueryUIAction((ListValueQueryHandler)this.QuerySystemUnitConfiguration, this.Unit);
        }

        ListValue QuerySystemUnitConfiguration()
        {
            return (ListValue)this.ExecuteServiceCall(delegate
            {
                // For a configuration that is not B1500A, this is the single entry "Unknown".
                return new ListValue(this.UnitConfiguration.ToArray());
            });
        }
    }
}
