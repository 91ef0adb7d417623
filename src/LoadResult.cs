namespace Bellanor
{
	/// <summary>
	/// Outcome of an asset load.
	/// </summary>
	public enum LoadResult
	{
		Success = 0,
		NotFound = 1,
		Failed = 2,
		Cancelled = 3
	}
}
