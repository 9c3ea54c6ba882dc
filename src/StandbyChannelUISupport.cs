/*
 * Exposes one boolean standby setting to remote commands. The constructor binds StandbyState to a
 * setter and a query. Both handlers run as delegates passed to ExecuteServiceCall, not the locking
 * variant, and each first calls the workspace-ready and idle assertions.
 */
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
	public class StandbyChannelUISupport : UISupportBase
	{
		// ------------------------------------------------------------
		// Declare the SCPI commands and queries applicable for StandbyChannel.
		// ------------------------------------------------------------
		public readonly BooleanDataElement StandbyState = new BooleanDataElement(false);
		public readonly CommandUIAction StandbyStateCommand;
		public readonly QueryUIAction StandbyStateQuery;

		// ------------------------------------------------------------
		// Constructor, perform SCPI setting declaration
		// ------------------------------------------------------------
		public StandbyChannelUISupport(IServiceEntry entry)
			: base(entry)
		{
			StandbyStateCommand = new CommandUIAction(new BooleanSetterHandler(SetStandbyState), null, StandbyState);
			StandbyStateQuery = new QueryUIAction(new BooleanQueryHandler(QueryStandbyState), StandbyState);
		}

		// ------------------------------------------------------------
		// Provide the implementations of the SCPI setting handlers
		// ------------------------------------------------------------
		private void SetStandbyState(bool state)
		{
			ExecuteServiceCall(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();

					// FixUpDefinition runs before every switch, both when turning standby on and
					// when turning it off.
					StandbyChannel.FixUpDefinition();
					if (state)
						StandbyChannel.StandbyOn();
					else
						StandbyChannel.StandbyOff();

					return null;
				});
		}

		private bool QueryStandbyState()
		{
			return (bool) ExecuteServiceCall(
			              	delegate
			              	{
			              		AssertWorkspaceReady();
			              		AssertIdle();

			              		// Any state other than On, including values beyond On and Off,
			              		// reads as false.
			              		switch (StandbyChannel.State)
			              		{
			              			case StandbyStates.On:
			              				return true;
			              			case StandbyStates.Off:
			              				return false;
			              			default:
			              				return false;
			              		}
			              	});
		}
	}
}
