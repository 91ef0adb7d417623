/*
 * Fills a ListView with worker cards and reports selections through onWorkerCardSelected.
 * RefreshItems runs at Start and on every change to the employee collection, and clears the list
 * before adding cards. It adds the next employee slot when any employee is still locked, then
 * employed workers by employee index. After them it adds either the carpenter or all remaining
 * workers in sorted order, depending on the user's hiring flags. It then reselects focusedWorker
 * if one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	public class WorkerCardsControl : Control
	{
		public ListView listView;

		/// <summary>
		/// Set by callers to keep a worker selected across rebuilds.
		/// </summary>
		public Worker focusedWorker { get; set; }

        public Action<object> onWorkerCardSelected;

        protected override void Start()
		{
			base.Start();

			listView.onObjectSelected += OnSelectedObjectChange;

            Game.instance.user.Employees.onChildChange += OnEmployeeChange;

			RefreshItems();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

            Game.instance.user.Employees.onChildChange -= OnEmployeeChange;

			listView.onObjectSelected -= OnSelectedObjectChange;
		}

        void OnEmployeeChange(object sender, CallbackArg e)
        {
            RefreshItems();
        }

        public void RefreshItems()
		{
			listView.DeleteAll();

            SlotData nextEmployeeSlot = null;
            int unlockedEmployeeCount = Game.instance.user.Employees.Where(x => !x.Locked).Count();
            // A slot is looked for only when at least one employee is still locked.
            if (unlockedEmployeeCount < Game.instance.user.Employees.Count)
            {
                nextEmployeeSlot = Game.instance.data.FindEmployeeSlot(Game.instance.user.FindNextEmployeeToUnlock().Index);
            }

            if (nextEmployeeSlot != null)
            {
                listView.AddItem(nextEmployeeSlot);
            }

            if (!Game.instance.user.CanScrollWorkers())
            {
                listView.DisableScroll();
            }

            List<Worker> _employedWorkers = new List<Worker>();

            // Because workers are sorted by their uid, it is possible
            // that there could be a new worker such as MrBike and index 16 and it'd
            // display as the last worker. Instead, these need to be displayed fist. 
            _employedWorkers.AddRange((from employee in Game.instance.user.Employees.OrderBy(x => x.Index) where employee.Worker != null select employee.Worker)
                .ToList());

            // This uses the alphabet to sort workers but it doesn't include employees.
            Worker[] workers = Game.instance.user.Workers.Where(x => !_employedWorkers.Contains(x)).ToArray();
            // Remaining workers are sorted unlocked first, then by xpScale ascending, then by uid.
            Utils.Quicksort(workers, filterByUnlocked);

            foreach (Worker worker in _employedWorkers)
            {
                listView.AddItem(worker);
            }

            // With ForceCanHireWorker set, the list holds only the slot card and employed workers.
            if (!Game.instance.user.ForceCanHireWorker)
            {
                // When not every worker can be hired, the carpenter alone follows the employees,
                // and only if it isn't employed already.
                if (!Game.instance.user.CanHireAllWorkers())
                {
                    // We want to show the carpenter after the locked
                    string carpenterUid = "carpenter";
                    Worker carpenterWorker = Game.instance.user.FindWorkerByUid(carpenterUid);
                    if (!_employedWorkers.Contains(carpenterWorker))
                    {
                        listView.AddItem(carpenterWorker);
                    }
                }

                // Show all workers if we're allowed to hire everyone
                else
                {
                    foreach(Worker worker in workers)
                    {
                        listView.AddItem(worker);
                    }
                }
            }

			// Restores the caller's selection after the list was rebuilt.
			if (focusedWorker != null)
			{
				listView.SelectedObject = focusedWorker;
			}
		}

		void OnSelectedObjectChange()
		{
            // The selected object may be a Worker or the SlotData of the slot card.
            Utils.Fire<object>(onWorkerCardSelected, listView.SelectedObject);
        }

        int filterByUnlocked(object a, object b)
        {
            Worker workerA = a as Worker;
            Worker workerB = b as Worker;

            // Bring the unlocked worker to the front
            if (workerA.isUnlocked && !workerB.isUnlocked)
            {
                return -1;
            }
            else if (!workerA.isUnlocked && workerB.isUnlocked)
            {
                return 1;
            }

            // have them sorted by their scale
            int value = filterByScale(a, b);

            if (value == 0)
            {
                // Ties on scale fall back to comparing uid strings, so equal-scale workers still
                // get a fixed order.
                return workerA.Uid.value.CompareTo(workerB.Uid.value);
            }
            else
            {
                return value;
            }
        }

        int filterByScale(object a, object b)
        {
            Worker workerA = a as Worker;
            Worker workerB = b as Worker;

            // Smaller xpScale sorts first.
            return workerA.data.xpScale.CompareTo(workerB.data.xpScale);
        }
    }
}
