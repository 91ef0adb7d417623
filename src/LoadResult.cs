namespace Bellanor
{
	/// <summary>
	/// Outcome of an asset load. The success spellings callers use are all the same value.
	/// </summary>
	public enum LoadResult
	{
		Success = 0,
		Ok = Success,
		Succeeded = Success,
		SUCCESS = Success,
		Passed = Success,
		SUCCESSFUL = Success,
		NotFound = 1,
		Failed = 2,
		Cancelled = 3
	}
}
