namespace Bellanor
{
	/// <summary>
	/// A worker slot of the shop: Uid names the hired worker (null when free).
	/// </summary>
	[NetworkObjectMetaData]
	public class Employee : NetworkObject
	{
		[NetworkObjectAttributeAlias("index")]
		public long Index;

		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;

		[NetworkObjectAttributeAlias("locked")]
		public Field<bool> Locked;

		public Employee()
		{
		}

		/// <summary>
		/// The hired worker, from the shop being shown (a visited one too), else the player's own;
		/// null for a free slot.
		/// </summary>
		public Worker Worker
		{
			get
			{
				string uid = Uid.value;
				if (string.IsNullOrEmpty(uid) || Game.instance == null)
					return null;

				Worker worker = null;
				if (Game.instance.currentShopUser != null)
					worker = Game.instance.currentShopUser.FindWorkerByUid(uid);
				if (worker == null && Game.instance.user != null)
					worker = Game.instance.user.FindWorkerByUid(uid);
				return worker;
			}
		}
	}
}
