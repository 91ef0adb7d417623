/*
 * Workers screen that creates a worker control each time it is shown, makes it the full-screen
 * window and listens for selections until hidden. Selecting a Worker opens a detail view.
 * Selecting a SlotData opens a popup to unlock the next employee slot, and the popup's result is
 * sent as an UnlockNextSlot command.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewWorkers : View
	{
		public WorkerControl workerPrefab;
		public RectTransform workerPanel;
		private WorkerControl workerControl;
		public PaySlotUnlockControl unlockPrefab;
		private ServerCommand _command = new ServerCommand();

		protected override void OnViewInit()
		{
		}

		protected override void OnViewShutdown()
		{
		}

		protected override void OnViewShow()
		{
			// A new control is cloned on every show, so each show needs its matching hide to
			// unsubscribe.
			workerControl = Control.Clone<WorkerControl>(workerPrefab, false);
			workerControl.onWorkerSelected += OnWorkerSelected;
			WindowManager.instance.SetFullScreenWindow(workerControl, false);
		}

		protected override void OnViewHide()
		{
			workerControl.onWorkerSelected -= OnWorkerSelected;
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}

		private void OnWorkerSelected(object worker)
		{
			if (worker is Worker)
			{
				Worker selected = worker as Worker;
				ViewDetail detail = Game.instance.views.ViewCreate<ViewDetail>();
				detail.worker = selected;
				detail.ViewShow();
			}
			else if (worker is SlotData)
			{
				// The clicked SlotData is not read; the popup's slot comes from the next employee
				// to unlock, and nothing opens when there is none.
				Employee employee = Game.instance.user.FindNextEmployeeToUnlock();
				if (employee != null)
				{
					SlotData employeeSlotData = Game.instance.data.FindEmployeeSlot(employee.Index);
					PaySlotUnlockControl unlockControl = Control.Clone<PaySlotUnlockControl>(unlockPrefab, false);
					unlockControl.mode = PaySlotUnlockControl.Mode.Employee;
					unlockControl.data = employeeSlotData;
					unlockControl.callback = result =>
					{
						if (result == PaySlotUnlockControl.DialogResult.Gems)
						{
							// Paying with gems sends the slot's gem price as the prediction; the
							// default result sends useGems false with prediction 0, and any other
							// result sends nothing.
							_command.Send(new object[] { "command", "UnlockNextSlot", "useGems", true, "gemsPrediction", employeeSlotData.gems, "kind", User.UNLOCK_SLOT_EMPLOYEE });
						}
						else if (result == default(PaySlotUnlockControl.DialogResult))
						{
							_command.Send(new object[] { "command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", User.UNLOCK_SLOT_EMPLOYEE });
						}
					};
					WindowManager.instance.SetPopupWindow(unlockControl, true, false);
				}
			}
		}
	}
}
