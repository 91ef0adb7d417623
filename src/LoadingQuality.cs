namespace Bellanor
{
	/// <summary>
	/// Art quality a data package is built for and the loader asks for.
	/// </summary>
	public enum LoadingQuality
	{
		low,
		medium,
		high
	}
}
