/*
 * Exposes SMU zero-offset cancellation to remote SCPI commands and queries. The constructor binds
 * each public data element to a command or query action whose handler is one of the private
 * methods below. Every handler body runs as a delegate passed to ExecuteServiceCallWithLock, and
 * it calls the workspace, idle and applicability assertions before it touches the items from
 * SmuZeroCancel.GetAvailableItems. The enable and disable commands only set each item's Subjected
 * flag, and ApplyZeroCancel then turns those flags into Apply or Omit calls and signals
 * StateChanged. The measurement command releases its overlapped event once measurement starts,
 * then waits for it to end before it applies the new offsets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.B1500.RemoteControl
{
	public class SmuZeroCancelUISupport : CalibrationUISupportBase
	{
		// ------------------------------------------------------------
		// Declare the SCPI commands and queries applicable for SmuZeroCancel.
		// ------------------------------------------------------------
		public readonly ListDataElement EffectiveSmuList = new ListDataElement(new ListValue(new string[0]));
		/// <summary>
		/// Marks the named SMUs as subjected and then applies. SMUs not named keep their current
		/// mark, so this adds to the set rather than replacing it.
		/// </summary>
		public readonly CommandUIAction EffectiveSmuListCommand;
		/// <summary>
		/// Returns the names of the items whose Subjected flag is set, in GetAvailableItems order,
		/// which may be an empty list.
		/// </summary>
		public readonly QueryUIAction EffectiveSmuListQuery;
		public readonly CommandUIAction EnableAllSmusCommand;
		public readonly CommandUIAction DisableAllSmusCommand;

		public readonly BooleanDataElement ZeroCancelState = new BooleanDataElement(false);
		/// <summary>
		/// Reports true when at least one available item is Applied. Items that are only subjected
		/// do not count.
		/// </summary>
		public readonly QueryUIAction ZeroCancelStateQuery;

		/// <summary>
		/// SMU-name argument shared by the PLC, full-range and measurement-result actions.
		/// </summary>
		public readonly StringDataElement SmuName = new StringDataElement("");
		/// <summary>
		/// Any integer is accepted, because ToIntegTime snaps it into the range 1 to 100 PLC.
		/// </summary>
		public readonly IntDataElement PlcCount = new IntDataElement(0);
		public readonly CommandUIAction PlcCountCommand;
		public readonly QueryUIAction PlcCountQuery;
		/// <summary>
		/// The inverse of the item's Omitting1pARange flag. It only takes effect on
		/// IAsHrSmuIOffsetCancelItem items.
		/// </summary>
		public readonly BooleanDataElement FullRange = new BooleanDataElement(false);
		public readonly CommandUIAction FullRangeCommand;
		public readonly QueryUIAction FullRangeQuery;

		/// <summary>
		/// Per-range offset values for one SMU. The item type sets the length, from zero to four
		/// values.
		/// </summary>
		public readonly ListDataElement CurrentList = new ListDataElement(new ListValue(new double[0]));
		public readonly CommandUIAction MeasureCommand;
		public readonly QueryUIAction MeasureQuery;

		// ------------------------------------------------------------
		// Constructor, perform SCPI setting declaration
		// ------------------------------------------------------------
		public SmuZeroCancelUISupport(IServiceEntry entry)
			: base(entry)
		{
			EffectiveSmuListCommand = new CommandUIAction(new ListValueSetterHandler(EnableSmuZeroCancel), null, EffectiveSmuList);
			EffectiveSmuListQuery = new QueryUIAction(new ListValueQueryHandler(QueryEffectiveSmuList), EffectiveSmuList);
			EnableAllSmusCommand = new CommandUIAction(new InvokeHandler(EnableAllSmusZeroCancel), null);
			DisableAllSmusCommand = new CommandUIAction(new InvokeHandler(DisableAllSmusZeroCancel), null);

			ZeroCancelStateQuery = new QueryUIAction(new BooleanQueryHandler(QueryZeroCancelState), ZeroCancelState);

			// The data elements follow the handler's parameter order, smu then count. The query
			// lists its result element, PlcCount, before its SmuName argument, as in the other
			// queries here.
			PlcCountCommand = new CommandUIAction(new PlcCountSetterHandler(SetPlcCount), null, SmuName, PlcCount);
			PlcCountQuery = new QueryUIAction(new PlcCountQueryHandler(QueryPlcCount), PlcCount, SmuName);
			FullRangeCommand = new CommandUIAction(new FullRangeSetterHandler(SetFullRange), null, SmuName, FullRange);
			FullRangeQuery = new QueryUIAction(new FullRangeQueryHandler(QueryFullRange), FullRange, SmuName);

			// Built as an OverlappedOperationUIAction, so the handler receives the shared
			// overlapped event element instead of a value.
			MeasureCommand = new OverlappedOperationUIAction(new OverlappedCommandHandler(StartMeasurement), null, OverlappedOperationEventDataElement.Instance);
			MeasureQuery = new QueryUIAction(new ListValueQueryHandlerWithString(QueryMeasurementResult), CurrentList, SmuName);
		}

		// ------------------------------------------------------------
		// Provide the implementations of the SCPI setting handlers
		// ------------------------------------------------------------
		private void EnableSmuZeroCancel(ListValue smulist)
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();
					AssertSmuZeroCancelApplicable();

					string[] nameList = (string[]) smulist.ToArray();

					// check whether every element in 'nameList' exists
					// Every name is validated before any bit is changed. An unknown name throws
					// from GetSmuZeroCancelItem and leaves all marks untouched.
					foreach (string name in nameList)
						GetSmuZeroCancelItem(name);

					// mark the 'Subjected' bits according to the given information
					foreach (string name in nameList)
						GetSmuZeroCancelItem(name).Subjected = true;
					// Apply or Omit is issued for every available item, so items subjected by
					// earlier commands are applied again as well.
					ApplyZeroCancel();

					return null;
				});
		}

		private ListValue QueryEffectiveSmuList()
		{
			return (ListValue) ExecuteServiceCallWithLock(
			                   	delegate
			                   	{
			                   		AssertWorkspaceReady();
									AssertIdle();
									AssertSmuZeroCancelApplicable();

			                   		List<string> list = new List<string>();
									foreach (ISmuZeroCancelItem item in SmuZeroCancel.GetAvailableItems())
									{
										if (item.Subjected)
											list.Add(item.Target.Name);
									}
									return new ListValue(list.ToArray());
			                   	});
		}

		private void EnableAllSmusZeroCancel()
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();
					AssertSmuZeroCancelApplicable();

					// mark the 'Subjected' bits
					ISmuZeroCancelItem[] availables = SmuZeroCancel.GetAvailableItems();
					// With every item marked, ApplyZeroCancel calls Apply on each one.
					foreach (ISmuZeroCancelItem item in availables)
						item.Subjected = true;
					ApplyZeroCancel();

					return null;
				});
		}

		private void DisableAllSmusZeroCancel()
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();
					AssertSmuZeroCancelApplicable();

					// mark the 'Subjected' bits
					ISmuZeroCancelItem[] availables = SmuZeroCancel.GetAvailableItems();
					// With every mark cleared, ApplyZeroCancel calls Omit on each item.
					foreach (ISmuZeroCancelItem item in availables)
						item.Subjected = false;
					ApplyZeroCancel();

					return null;
				});
		}

		private bool QueryZeroCancelState()
		{
			return (bool) ExecuteServiceCallWithLock(
			              	delegate
			              	{
			              		AssertWorkspaceReady();
								AssertIdle();
								AssertSmuZeroCancelApplicable();

			              		ISmuZeroCancelItem[] availables = SmuZeroCancel.GetAvailableItems();
								foreach (ISmuZeroCancelItem item in availables)
								{
									// Returns on the first applied item. An empty item list gives
									// false.
									if (item.Applied)
										return true;
								}

								return false;
			              	});
		}

		private void SetPlcCount(string smu, int count)
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();
					AssertSmuZeroCancelApplicable();

					// Only the integration time is stored and StateChanged is signalled. No Apply
					// or Omit is issued here.
					GetSmuZeroCancelItem(smu).IntegTime = ToIntegTime(count);
					SmuZeroCancel.StateChanged.Set();

					return null;
				});
		}

		private int QueryPlcCount(string smu)
		{
			return (int) ExecuteServiceCallWithLock(
			             	delegate
			             	{
			             		AssertWorkspaceReady();
								AssertIdle();
								AssertSmuZeroCancelApplicable();

			             		// Reads back the descriptor name written by ToIntegTime, so "16
			             		// PLC" gives 16.
			             		return ToPlcCount(GetSmuZeroCancelItem(smu).IntegTime.Name);
			             	});
		}

		private void SetFullRange(string smu, bool value)
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					AssertWorkspaceReady();
					AssertIdle();
					AssertSmuZeroCancelApplicable();

					ISmuZeroCancelItem item = GetSmuZeroCancelItem(smu);
					// Other item types ignore the value but still signal StateChanged.
					if (item is IAsHrSmuIOffsetCancelItem)
						(item as IAsHrSmuIOffsetCancelItem).Omitting1pARange = !value;
					SmuZeroCancel.StateChanged.Set();

					return null;
				});
		}

		private bool QueryFullRange(string smu)
		{
			return (bool) ExecuteServiceCallWithLock(
			              	delegate
			              	{
			              		AssertWorkspaceReady();
								AssertIdle();
								AssertSmuZeroCancelApplicable();

			              		ISmuZeroCancelItem item = GetSmuZeroCancelItem(smu);
								// Items that are not IAsHrSmuIOffsetCancelItem report false, so
								// full range reads as off for them.
								if (item is IAsHrSmuIOffsetCancelItem)
									return !((item as IAsHrSmuIOffsetCancelItem).Omitting1pARange);
								else
									return false;
			              	});
		}

		private void StartMeasurement(OverlappedOperationEvent overlapped)
		{
			ExecuteServiceCallWithLock(
				delegate
				{
					// Checked before the try block, so the finally block never calls Set on a null
					// event.
					if (overlapped == null)
						throw new ArgumentNullException("OverlappedOperationEvent == null");

					try
					{
						AssertWorkspaceReady();
						AssertIdle();
						AssertSmuZeroCancelApplicable();

						SmuZeroCancel.Measure();
					}
					finally
					{
						// Signalled in finally, so the waiting client is released both when
						// Measure starts and when an assertion throws. When something throws, the
						// exception propagates after this and the polling below is skipped.
						overlapped.Set();
					}

					// Polls Measuring every 500 ms with no timeout. The delegate does not return
					// until measurement has stopped.
					while (true)
					{
						if (!SmuZeroCancel.Measuring)
							break;
						Thread.Sleep(TimeSpan.FromMilliseconds(500));
					}
					// If this throws, ApplyZeroCancel below is skipped and the new offsets are not
					// applied.
					SmuZeroCancel.ThrowRuntimeException();

					ApplyZeroCancel();

					return null;
				});
		}

		private ListValue QueryMeasurementResult(string smu)
		{
			return (ListValue) ExecuteServiceCallWithLock(
			                   	delegate
			                   	{
			                   		AssertWorkspaceReady();
									AssertIdle();
									AssertSmuZeroCancelApplicable();

			                   		return new ListValue(ComposeCurrentList(GetSmuZeroCancelItem(smu)));
			                   	});
		}

		// ------------------------------------------------------------
		// Miscellaneous
		// ------------------------------------------------------------
		private ISmuZeroCancelItem GetSmuZeroCancelItem(string smu)
		{
			// Linear search for an exact, case-sensitive name match. The first matching item wins.
			ISmuZeroCancelItem[] availables = SmuZeroCancel.GetAvailableItems();
			foreach (ISmuZeroCancelItem item in availables)
				if (item.Target.Name == smu)
					return item;
			// SmuNotFound carries the unmatched name as its argument.
			throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.SmuNotFound, smu);
		}

		private void ApplyZeroCancel()
		{
			ISmuZeroCancelItem[] availables = SmuZeroCancel.GetAvailableItems();
			foreach (ISmuZeroCancelItem item in availables)
			{
				// A subjected item gets Apply and every other item gets Omit, so after this call
				// the applied state mirrors the marks exactly.
				if (item.Subjected)
					item.Apply();
				else
					item.Omit();
			}
			SmuZeroCancel.StateChanged.Set();
		}

		private double[] ComposeCurrentList(ISmuZeroCancelItem item)
		{
			List<double> ret = new List<double>();
			// The type tests run in this order and the first match decides the list. AsHr items
			// give the 1nA, 100pA and 10pA offsets, plus 1pA unless that range is omitted, so 3 or
			// 4 values.
			if (item is IAsHrSmuIOffsetCancelItem)
			{
				ret.Add((item as IAsHrSmuIOffsetCancelItem).Offset1nARange.Value);
				ret.Add((item as IAsHrSmuIOffsetCancelItem).Offset100pARange.Value);
				ret.Add((item as IAsHrSmuIOffsetCancelItem).Offset10pARange.Value);
				if (!(item as IAsHrSmuIOffsetCancelItem).Omitting1pARange)
					ret.Add((item as IAsHrSmuIOffsetCancelItem).Offset1pARange.Value);
			}
			else if (item is IHrSmuIOffsetCancelItem)
			{
				ret.Add((item as IHrSmuIOffsetCancelItem).Offset1nARange.Value);
				ret.Add((item as IHrSmuIOffsetCancelItem).Offset100pARange.Value);
				ret.Add((item as IHrSmuIOffsetCancelItem).Offset10pARange.Value);
			}
			else if (item is IHpSmuIOffsetCancelItem)
			{
				// HP, MP and HV items each give only the 1nA offset. An item that matches none of
				// the tested types yields an empty array.
				ret.Add((item as IHpSmuIOffsetCancelItem).Offset1nARange.Value);
			}
			else if (item is IMpSmuIOffsetCancelItem)
			{
				ret.Add((item as IMpSmuIOffsetCancelItem).Offset1nARange.Value);
			}
			else if (item is IHcSmuIOffsetCancelItem)
			{
				// Now 'HCSMU' always returns no data.
			}
			else if (item is IHvSmuIOffsetCancelItem)
			{
				ret.Add((item as IHvSmuIOffsetCancelItem).Offset1nARange.Value);
			}

			return ret.ToArray();
		}

		private static Descriptor ToIntegTime(int count)
		{
			// Values at or below zero become 1, and values of 100 or more become 100. For example,
			// 30 passes 2, 5, 10, 16 and 25, stops at 50 and becomes 25, giving "25 PLC".
			if (count <= 0)
				count = 1;
			else if (count >= 100)
				count = 100;
			else
			{
				int[] plcSteps = new int[] { 1, 2, 5, 10, 16, 25, 50, 100 };
				// Starts at index 1 so plcSteps[i - 1] is the largest step not above count. An
				// exact match such as 10 stops at the next step and keeps 10.
				for (int i = 1; i < plcSteps.Length; i++)
					if (count < plcSteps[i])
					{
						count = plcSteps[i - 1];
						break;
					}
			}

			return new Descriptor(count.ToString() + " PLC");
		}

		private static int ToPlcCount(string integTime)
		{
			// Removes the 4-character " PLC" suffix added by ToIntegTime. A name without that form
			// makes Substring or int.Parse throw.
			return int.Parse(integTime.Substring(0, integTime.Length - 4));
		}

		// ------------------------------------------------------------
		// declare delegates for the SCPI setting handlers
		// ------------------------------------------------------------
		private delegate void PlcCountSetterHandler(string smu, int count);

		private delegate int PlcCountQueryHandler(string smu);

		private delegate void FullRangeSetterHandler(string smu, bool value);

		private delegate bool FullRangeQueryHandler(string smu);
	}
}
