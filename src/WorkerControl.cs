/*
 * Builds the employees panel. Start clones a cards list and puts worker cards inside it, wires the
 * close, info and selection handlers, and subscribes to the user's Employees collection so the
 * used/unlocked counter stays current. A selected card is forwarded to onWorkerSelected. The info
 * button opens an unlock popup for the next employee slot, and the player's choice is sent as an
 * UnlockNextSlot command. OnDestroy closes the workers view if one exists and removes each handler
 * that Start added.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;

namespace Bellanor
{
    public class WorkerControl : Control
    {        
		public CardsListHalfControl cardsListPrefab;
		private CardsListHalfControl cardsList;
        public WorkerCardsControl workerCardsPrefab;
		public PaySlotUnlockControl unlockPrefab;

		public CardsListControl.AnimMode animMode { get; set; }
        public WorkerCardsControl workerCards { get; set; }
        public Action<object> onWorkerSelected;

		public Material normalMat;
		public Material positiveMat;
		public Material negativeMat;

		protected override void Awake()
		{
			base.Awake();
		}

        protected override void Start()
        {
            base.Start();
      
            cardsList = Control.Clone(cardsListPrefab);
            cardsList.SetParent(this);
            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);
			cardsList.infoText.text = Game.instance.text.GetText ("employees");
            
            workerCards = Control.Clone(workerCardsPrefab);
            workerCards.SetParent(cardsList.cardsPanel);
            workerCards.onWorkerCardSelected += OnWorkerSelected;
			Game.instance.user.Employees.onChange += OnEmployeeChange;
			Game.instance.user.Employees.onChildChange += OnEmployeeChange;
			cardsList.infoButton.onClick.AddListener(OnAddSlot);
			// Called once by hand so the counter is filled before any change event arrives.
			OnEmployeeChange(null, null);
        }

		protected override void OnDestroy() {
			base.OnDestroy();
			View view = Game.instance.views.GetView<ViewWorkers>();
			if(view != null) {
				view.ViewClose();
			}
			workerCards.onWorkerCardSelected -= OnWorkerSelected;
			cardsList.exitButton.onClick.RemoveListener(OnCloseClick);
			cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
			Game.instance.user.Employees.onChange -= OnEmployeeChange;
			Game.instance.user.Employees.onChildChange -= OnEmployeeChange;
			cardsList.infoButton.onClick.RemoveListener(OnAddSlot);
		}

        private void OnWorkerSelected(object worker)
        {
            Utils.Fire(onWorkerSelected, worker);
        }

        private void OnCloseClick()
        {
            Game.instance.views.GetView<ViewWorkers>().ViewClose();
        }

		private void OnEmployeeChange(object sender, CallbackArg e)
		{
			// Filled slots are employees with a non-empty Uid, and the limit is the number of
			// unlocked employees. With 3 hired out of 5 unlocked the counter shows 3 / 5 in
			// normalMat; 5 / 5 switches to negativeMat.
			int count = Game.instance.user.Employees.Count((x) => !string.IsNullOrEmpty(x.Uid.value));
			int limit = Game.instance.user.Employees.Count((x) => !x.Locked);
			if (count == limit)
			{
				cardsList.infoTextCount.fontSharedMaterial = negativeMat;
			}
			else
			{
				cardsList.infoTextCount.fontSharedMaterial = normalMat;
			}
			cardsList.infoTextCount.text = string.Format("{0} / {1}", count.ToString(), limit.ToString());
			// The add-slot button is shown only while some employees are still locked, that is,
			// while the unlocked count is below the total.
			cardsList.infoButton.gameObject.SetActive(limit<Game.instance.user.Employees.Count);
		}

		private void OnAddSlot()
		{
			// Does nothing when there is no next employee to unlock.
			Employee employee = Game.instance.user.FindNextEmployeeToUnlock();
			if (employee != null)
			{
				SlotData data = Game.instance.data.FindEmployeeSlot(employee.Index);
				PaySlotUnlockControl popup = Control.Clone(unlockPrefab);
				popup.mode = PaySlotUnlockControl.Mode.Employee;
				popup.data = data;
				popup.callback = (result) => {
					if (result == PaySlotUnlockControl.DialogResult.Gems)
					{
						// The slot's gem price is sent as gemsPrediction, while paying with gold
						// sends 0. Any other dialog result sends no command.
						m_Command.Send("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", data.gems, "kind", User.UNLOCK_SLOT_EMPLOYEE);
					}
					else if (result == PaySlotUnlockControl.DialogResult.Gold)
					{
						m_Command.Send("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", User.UNLOCK_SLOT_EMPLOYEE);
					}
				};
				WindowManager.instance.SetPopupWindow(popup, true, false);
			}
		}

		private ServerCommand m_Command = new ServerCommand();
    }
}
