namespace Bellanor
{
	/// <summary>
	/// The shop of the player being visited: the same world, built from the visited user, that
	/// the visitor can look at but not change (no clicks on it are handled).
	/// </summary>
	public class ViewShopVisit : ViewShop
	{
		public override bool canClick
		{
			get { return false; }
		}

		protected override User shopUser
		{
			get { return Game.instance.visitingUser; }
		}
	}
}
