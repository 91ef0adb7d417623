namespace Bellanor
{
	/// <summary>
	/// What a tutorial step waits for besides a click.
	/// </summary>
	public enum eTutorialEventType
	{
		Longpress,
		LevelUpPlayerGoal,
		LevelUpWorkerGoal,
		UnlockItemGoal
	}
}
