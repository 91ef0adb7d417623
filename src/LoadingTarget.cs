namespace Bellanor
{
	/// <summary>
	/// Platform family whose bundles the loader reads; its name is also sent to the server as
	/// "platform".
	/// </summary>
	public enum LoadingTarget
	{
		standalone,
		android,
		ios,
		webgl
	}
}
