namespace Bellanor
{
	/// <summary>
	/// Which of a character's two skeletons is shown: facing the camera or turned away.
	/// </summary>
	public enum eSkeletonType
	{
		eInvalid = -1,
		eFront = 0,
		eBack = 1
	}
}
