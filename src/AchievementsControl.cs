namespace Bellanor {
	/// <summary>
	/// The achievements screen of ViewAchievements, which nothing opens (the profile's
	/// achievements tab, DetailShopkeeperAchievementsControl, lists and claims them).
	/// </summary>
	public class AchievementsControl : Control {
	}
}
