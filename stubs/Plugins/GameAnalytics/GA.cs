// Stands in for GameAnalytics v1 (GA, GA_Settings, GA_API and its GenericInfo/Design/Error parts,
// GA_Error.SeverityType): settings and session id are kept, events are written to the Unity log and
// sent nowhere.
using UnityEngine;

public static class GA
{
	static readonly GA_Settings _settings = new GA_Settings();
	static readonly GA_API _api = new GA_API();

	public static GA_Settings SettingsGA
	{
		get { return _settings; }
	}

	public static GA_API API
	{
		get { return _api; }
	}
}

public class GA_Settings
{
	/// <summary>The build name sent with every event.</summary>
	public string Build = "";

	public void SetCustomUserID(string customID)
	{
	}
}

public class GA_API
{
	public readonly GA_GenericInfo GenericInfo = new GA_GenericInfo();
	public readonly GA_Design Design = new GA_Design();
	public readonly GA_Error Error = new GA_Error();
}

public class GA_GenericInfo
{
	public string SessionID { get; private set; }

	public void SetSessionUUID(string sessionID)
	{
		SessionID = sessionID;
	}
}

public class GA_Design
{
	public void NewEvent(string eventName, float eventValue)
	{
		Debug.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"GA design event {0} = {1} (session {2}, build {3}; not sent)", eventName, eventValue,
			GA.API.GenericInfo.SessionID, GA.SettingsGA.Build));
	}
}

public class GA_Error
{
	public enum SeverityType
	{
		critical,
		error,
		warning,
		info,
		debug
	}

	public void NewErrorEvent(SeverityType severity, string message)
	{
		Debug.Log("GA error event [" + severity + "] " + message + " (not sent)");
	}
}
