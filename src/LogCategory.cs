namespace Bellanor
{
	/// <summary>
	/// Tag of a Logger line; All is for lines that belong to no one subsystem.
	/// </summary>
	public enum LogCategory
	{
		All,
		Game,
		Net,
		Data,
		Authentication,
		Payment,
		AdNetworks,
		Profiler
	}
}
