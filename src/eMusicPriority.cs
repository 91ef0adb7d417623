namespace Bellanor
{
	/// <summary>
	/// Music priority, in increasing order: a call of equal or higher priority replaces the
	/// music playing.
	/// </summary>
	public enum eMusicPriority
	{
		low,
		medium,
		high
	}
}
