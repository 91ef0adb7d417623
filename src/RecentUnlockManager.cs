using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// The "new!" markers of heroes, workers and modules. A hero or worker is unseen while it is
	/// unlocked and its data flag is not yet in the player's flags (opening its detail sets the
	/// flag); the lists are rebuilt from the player at Init and whenever the heroes, workers,
	/// modifiers or flags change. A module is unseen from AddNotSeen (a module reward) until
	/// SetSeen. onChange fires whenever a marker appears or goes.
	/// </summary>
	public class RecentUnlockManager
	{
		/// <summary>
		/// One kind of unlockable: the unseen entries and the ones seen since Init.
		/// </summary>
		public class UnseenSet<T> where T : class
		{
			RecentUnlockManager _owner;
			HashSet<T> _unseen = new HashSet<T>();
			HashSet<T> _seen = new HashSet<T>();

			internal UnseenSet(RecentUnlockManager owner)
			{
				_owner = owner;
			}

			public int Count { get { return _unseen.Count; } }

			public bool HasUnseen(T data)
			{
				return data != null && _unseen.Contains(data);
			}

			public bool HasUnseen()
			{
				return _unseen.Count > 0;
			}

			public void SetSeen(T data)
			{
				if (data == null)
					return;
				_seen.Add(data);
				if (_unseen.Remove(data))
					_owner.FireChange();
			}

			public void AddNotSeen(T data)
			{
				if (data == null)
					return;
				_seen.Remove(data);
				if (_unseen.Add(data))
					_owner.FireChange();
			}

			/// <summary>
			/// Replaces the unseen entries by the given candidates, less those seen already;
			/// true when the set changed.
			/// </summary>
			internal bool Rebuild(IEnumerable<T> candidates)
			{
				HashSet<T> unseen = new HashSet<T>();
				foreach (T data in candidates)
				{
					if (data != null && !_seen.Contains(data))
						unseen.Add(data);
				}
				if (unseen.SetEquals(_unseen))
					return false;
				_unseen = unseen;
				return true;
			}

			internal void Clear()
			{
				_unseen.Clear();
				_seen.Clear();
			}
		}

		public event Action onChange;

		UnseenSet<CustomerData> _customers;
		UnseenSet<WorkerData> _workers;
		UnseenSet<ModuleData> _modules;

		public UnseenSet<CustomerData> customers { get { return _customers; } }
		public UnseenSet<WorkerData> workers { get { return _workers; } }
		public UnseenSet<ModuleData> modules { get { return _modules; } }

		public bool hasUnseenCustomers { get { return _customers.HasUnseen(); } }
		public bool hasUnseenWorkers { get { return _workers.HasUnseen(); } }
		public bool hasUnseenModules { get { return _modules.HasUnseen(); } }

		User _user;

		public RecentUnlockManager()
		{
			_customers = new UnseenSet<CustomerData>(this);
			_workers = new UnseenSet<WorkerData>(this);
			_modules = new UnseenSet<ModuleData>(this);
		}

		/// <summary>
		/// Follows the signed-in player (called from User.Init).
		/// </summary>
		public void Init()
		{
			Shutdown();
			_user = Game.instance.user;
			if (_user == null)
				return;

			_user.Customers.onChange += OnUserChange;
			_user.Customers.onChildChange += OnUserChange;
			_user.Workers.onChange += OnUserChange;
			_user.Workers.onChildChange += OnUserChange;
			_user.Modifier.onChange += OnUserChange;
			_user.Flags.callbackContext.onChanges += OnUserChanges;
			Refresh();
		}

		public void Shutdown()
		{
			if (_user != null)
			{
				_user.Customers.onChange -= OnUserChange;
				_user.Customers.onChildChange -= OnUserChange;
				_user.Workers.onChange -= OnUserChange;
				_user.Workers.onChildChange -= OnUserChange;
				_user.Modifier.onChange -= OnUserChange;
				_user.Flags.callbackContext.onChanges -= OnUserChanges;
				_user = null;
			}

			bool had = hasUnseenCustomers || hasUnseenWorkers || hasUnseenModules;
			_customers.Clear();
			_workers.Clear();
			_modules.Clear();
			if (had)
				FireChange();
		}

		void OnUserChange(object sender, CallbackArg e)
		{
			Refresh();
		}

		void OnUserChanges(object sender, CallbackArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Rebuilds the hero and worker markers from the player.
		/// </summary>
		public void Refresh()
		{
			if (_user == null)
				return;

			List<CustomerData> heroes = new List<CustomerData>();
			foreach (Customer customer in _user.Customers)
			{
				if (customer == null || customer.isLocked)
					continue;
				CustomerData data = customer.data;
				if (data != null && !_user.Flags.HasFlag(data.flag))
					heroes.Add(data);
			}

			List<WorkerData> workerDatas = new List<WorkerData>();
			bool workersKnown = _user.Modifier.value != null && _user.Modifier.value.ContainsKey("workers");
			if (workersKnown)
			{
				foreach (Worker worker in _user.Workers)
				{
					if (worker == null || !worker.isUnlocked)
						continue;
					WorkerData data = worker.data;
					if (data != null && !_user.Flags.HasFlag(data.flag))
						workerDatas.Add(data);
				}
			}

			bool changed = _customers.Rebuild(heroes);
			changed |= _workers.Rebuild(workerDatas);
			if (changed)
				FireChange();
		}

		internal void FireChange()
		{
			Utils.Fire(onChange);
		}
	}
}
