namespace Bellanor
{
	/// <summary>
	/// What a character's current animation shows.
	/// </summary>
	public enum eAnimState
	{
		eIdle,
		eWalking,
		eOther
	}
}
