/*
 * Lets remote commands list, open, query and close workspaces through the Workspace service, and
 * the constructor binds each data element to its command or query. Opening and closing are
 * overlapped operations. Each one releases the client's overlapped event once the request is
 * issued or rejected, then keeps its handler running while the workspace state changes.
 * Workspace.WorkspaceReady serves as the open-or-closed test: a zero-timeout WaitOne reports the
 * state, a timed WaitOne waits for opening, and a polling loop waits for it to clear on close.
 * Names are looked up in the owner catalog before the shared catalog.
 */
using System;
using System.Collections.Generic;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.B1500.Workspace.ServiceInterface;
using Agilent.B1500.Session.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
	public class WorkspaceUISupport : UISupportBase
	{
		/// <summary>
		/// Reported by OpenOrNotQuery. CLOSE is the element's initial value.
		/// </summary>
		public enum WorkspaceStates
		{
			OPEN,
			CLOSE,
		}

		// ------------------------------------------------------------
		// Declare the SCPI commands and queries applicable for Workspace.
		// ------------------------------------------------------------
		public readonly ListDataElement WorkspaceNameList = new ListDataElement(new ListValue(new string[0]));
		public readonly QueryUIAction WorkspaceNameListQuery;

		public readonly StringDataElement WorkspaceName = new StringDataElement("");
		public readonly CommandUIAction WorkspaceNameCommand;
		public readonly QueryUIAction WorkspaceNameQuery;

		public readonly EnumDataElement OpenOrNot = new EnumDataElement(WorkspaceStates.CLOSE);
		public readonly QueryUIAction OpenOrNotQuery;

		public readonly CommandUIAction CloseCommand;

		// ------------------------------------------------------------
		// Constructor, perform SCPI setting declaration
		// ------------------------------------------------------------
		public WorkspaceUISupport(IServiceEntry entry)
			: base(entry)
		{
			WorkspaceNameListQuery = new QueryUIAction(new ListValueQueryHandler(QueryWorkspaceNameList), WorkspaceNameList);

			// The handler receives the overlapped event and then the requested name, in the order
			// these elements are listed.
			WorkspaceNameCommand = new OverlappedOperationUIAction(new WorkspaceSelectCommandHandler(SelectWorkspace),
			                                                       null, OverlappedOperationEventDataElement.Instance,
			                                                       WorkspaceName);
			WorkspaceNameQuery = new QueryUIAction(new StringQueryHandler(QueryWorkspaceName), WorkspaceName);

			OpenOrNotQuery = new QueryUIAction(new WorkspaceStateQueryHandler(QueryOpenOrNot), OpenOrNot);

			CloseCommand = new OverlappedOperationUIAction(new WorkspaceCloseCommandHandler(CloseWorkspace), null,
			                                               OverlappedOperationEventDataElement.Instance);
		}

		// ------------------------------------------------------------
		// Provide the implementations of the SCPI setting handlers
		// ------------------------------------------------------------
		private ListValue QueryWorkspaceNameList()
		{
			return (ListValue) ExecuteServiceCall(delegate
			                                      	{
			                                      		List<string> list = new List<string>();
			                                      		// Owner workspaces come first and shared ones
			                                      		// follow. A name found in both catalogs appears
			                                      		// twice.
			                                      		foreach (WorkspaceInfo wsInfo in Workspace.GetOwnerWorkspaceCatalog())
			                                      		{
			                                      			list.Add(wsInfo.Name);
			                                      		}
			                                      		foreach (WorkspaceInfo wsInfo in Workspace.GetSharedWorkspaceCatalog())
			                                      		{
			                                      			list.Add(wsInfo.Name);
			                                      		}

			                                      		// An empty result raises NoWorkspaceExist instead of
			                                      		// returning an empty list.
			                                      		if (list.Count == 0)
			                                      			throw new InstrumentException(
			                                      				CustomMessageResources.RemoteControlError,
			                                      				CustomMessageResources.NoWorkspaceExist);

			                                      		return new ListValue(list.ToArray());
			                                      	});
		}

		private void SelectWorkspace(OverlappedOperationEvent overlapped, string name)
		{
			ExecuteServiceCall(
				delegate
				{
					if (overlapped == null)
						throw new ArgumentNullException("OverlappedOperationEvent == null");
					try
					{
						// Opening is refused while any workspace is current, so a client must
						// close the current one first.
						if (Workspace.CurrentWorkspace != null)
							throw new InstrumentException(CustomMessageResources.RemoteControlError,
							                              CustomMessageResources.WorkspaceAlreadyOpen);

						WorkspaceInfo item = FindWorkspace(name);
						if (item == null)
							throw new InstrumentException(CustomMessageResources.RemoteControlError,
							                              CustomMessageResources.WorkspaceNotFound, name);

						// Opens by ModuleId rather than by name, then requests that the workspace
						// be displayed.
						Workspace.OpenWorkspace(item.ModuleId);
						Workspace.DisplayWorkspaceRequested.Set();
					}
					finally
					{
						// Releases the client whether the open was issued or rejected. A
						// rejection's exception propagates after this and skips the wait.
						overlapped.Set();
					}
					// Waits up to 300 seconds for WorkspaceReady. The handler returns null in both
					// cases, so the wait only delays completion.
					if (Workspace.WorkspaceReady.WaitOne(TimeSpan.FromSeconds(300), true))
						return null;
					else
						return null;
				});
		}

		private string QueryWorkspaceName()
		{
			return (string) ExecuteServiceCall(
			                	delegate
			                	{
			                		AssertWorkspaceReady();
			                		// Safe to dereference only because AssertWorkspaceReady has
			                		// passed just before.
			                		return Workspace.CurrentWorkspace.Name;
			                	});
		}

		private WorkspaceStates QueryOpenOrNot()
		{
			return
				(WorkspaceStates) ExecuteServiceCall(
				                  	delegate
				                  	{
				                  		// Use Workspace.WorkspaceReady.WaitOne(TimeSpan.Zero) to check whether a workspace is opened.
				                  		if (Workspace.WorkspaceReady.WaitOne(TimeSpan.Zero, true))
				                  			return WorkspaceStates.OPEN;
				                  		else
				                  			return WorkspaceStates.CLOSE;
				                  	});
		}

		private void CloseWorkspace(OverlappedOperationEvent overlapped)
		{
			ExecuteServiceCall(
				delegate
				{
					if (overlapped == null)
						throw new ArgumentNullException("OverlappedOperationEvent == null");

					try
					{
						AssertWorkspaceReady();
						AssertIdle();

						// Closing is requested by signalling DestroyWorkspaceRequested, and the
						// loop below waits for the result.
						Workspace.DestroyWorkspaceRequested.Set();
					}
					finally
					{
						overlapped.Set();
					}

					// Sleeps at least once, then repeats every 500 ms while WorkspaceReady stays
					// signalled. There is no timeout.
					do
					{
						System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
					} while (Workspace.WorkspaceReady.WaitOne(TimeSpan.Zero, true));

					return null;
				});
		}

		// ------------------------------------------------------------
		// Miscellaneous
		// ------------------------------------------------------------
		private WorkspaceInfo FindWorkspace(string name)
		{
			// Exact name match, so an owner workspace hides a shared one with the same name.
			// Returns null when the name is absent, which SelectWorkspace turns into
			// WorkspaceNotFound.
			foreach (WorkspaceInfo wsInfo in Workspace.GetOwnerWorkspaceCatalog())
				if (wsInfo.Name == name)
					return wsInfo;

			foreach (WorkspaceInfo wsInfo in Workspace.GetSharedWorkspaceCatalog())
				if (wsInfo.Name == name)
					return wsInfo;

			return null;
		}

		// ------------------------------------------------------------
		// declare delegates for the SCPI setting handlers
		// ------------------------------------------------------------
		private delegate void WorkspaceSelectCommandHandler(OverlappedOperationEvent evt, string name);

		private delegate void WorkspaceCloseCommandHandler(OverlappedOperationEvent evt);

		private delegate WorkspaceStates WorkspaceStateQueryHandler();
	}
}
