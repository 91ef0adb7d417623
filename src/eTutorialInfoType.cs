namespace Bellanor
{
	/// <summary>
	/// How a tutorial step shows its text: a highlight alone, or a bubble on the left or right
	/// (the right ones with the barman or the carpenter speaking).
	/// </summary>
	public enum eTutorialInfoType
	{
		Highlight,
		InfoLeft,
		InfoLeftLowBubble,
		InfoRight,
		InfoRightBarman,
		InfoRightCarpenter
	}
}
