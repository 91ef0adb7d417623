// Stands in for the Facebook Unity SDK, both generations the code uses: one global FB with the v6
// calls (Login/Logout/AccessToken, FBResult callbacks, Canvas.Pay) and the v7 ones (Facebook.Unity
// result interfaces). Init makes FB initialized with nobody signed in. Login reads facebook.json in
// Application.persistentDataPath ({"id":..,"name":..,"token":..,"friends":[ids]}): with the file it signs
// in as that user, without it it answers "not available", as every call does while nobody is signed in.
// Signed in, the Graph answers "me" (id, name), "me/apprequests" (none) and "me/friends" (the ids), a
// request dialog answers with the friends' ids as the ones picked, and Logout signs out. Payments are
// never available. Every callback is answered at once.
using System.Collections.Generic;
using System.IO;
using Facebook;
using Facebook.Unity;

public static class FB
{
	internal const string NotAvailable = "Facebook is not available";

	static bool _initialized;
	static Dictionary<string, object> _user;
	static int _requests;

	/// <summary>True once Init has been called.</summary>
	public static bool IsInitialized
	{
		get { return _initialized; }
	}

	/// <summary>True from a Login that found facebook.json until Logout or the next Init.</summary>
	public static bool IsLoggedIn
	{
		get { return _user != null; }
	}

	/// <summary>The token of the signed-in user, empty while nobody is signed in.</summary>
	public static string AccessToken
	{
		get { return _user != null ? _user["token"] as string : ""; }
	}

	/// <summary>Marks the SDK initialized with nobody signed in and calls onInitComplete at once.</summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
	{
		if (_initialized)
		{
			UnityEngine.Debug.LogWarning("FB.Init called more than once");
		}
		_initialized = true;
		_user = null;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>Signs in as the user of facebook.json when the file is there; without it nobody is.</summary>
	public static void Login(string scope, FacebookDelegate callback)
	{
		string file = Path.Combine(UnityEngine.Application.persistentDataPath, "facebook.json");
		_user = File.Exists(file) ? MiniJSON.Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> : null;
		Answer(callback, _user == null ? null : MiniJSON.Json.Construct("user_id", _user["id"], "access_token", _user["token"]));
	}

	public static void Logout()
	{
		_user = null;
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		Answer(callback, Graph(query));
	}

	public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
	{
		if (callback != null)
		{
			callback(new Result(Graph(query)));
		}
	}

	/// <summary>The signed-in user's "me" and "me/friends", and no pending app request; null otherwise.</summary>
	static string Graph(string query)
	{
		if (_user == null)
		{
			return null;
		}
		string path = query.TrimStart('/').Split('?')[0];
		if (path == "me")
		{
			return MiniJSON.Json.Construct("id", _user["id"], "name", _user["name"]);
		}
		if (path == "me/apprequests")
		{
			return MiniJSON.Json.Construct("data", new List<object>());
		}
		if (path == "me/friends")
		{
			List<object> friends = new List<object>();
			foreach (object id in (List<object>)_user["friends"])
			{
				Dictionary<string, object> friend = new Dictionary<string, object>();
				friend["id"] = id;
				friends.Add(friend);
			}
			return MiniJSON.Json.Construct("data", friends);
		}
		return null;
	}

	/// <summary>
	/// A sent request, {"request":..,"to":[..]}, to the given ids or, when the dialog picks (null), to
	/// all the friends; null while nobody is signed in.
	/// </summary>
	static string Request(IEnumerable<object> to)
	{
		if (_user == null)
		{
			return null;
		}
		_requests++;
		return MiniJSON.Json.Construct("request", _requests.ToString(), "to", to ?? (List<object>)_user["friends"]);
	}

	/// <summary>The v6 request dialog (action type, object id, filters, exclusions, maximum, data, title).</summary>
	public static void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters,
		string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		Answer(callback, Request(null));
	}

	/// <summary>The v7 request dialog to chosen recipients.</summary>
	public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters,
		IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
		FacebookDelegate<IAppRequestResult> callback)
	{
		if (callback != null)
		{
			callback(new Result(Request(to)));
		}
	}

	/// <summary>Calls back with the text, or with a "not available" error when it is null.</summary>
	static void Answer(FacebookDelegate callback, string text)
	{
		if (callback != null)
		{
			callback(new FBResult(text, text == null ? NotAvailable : null));
		}
	}

	public static class Canvas
	{
		/// <summary>The pay dialog cannot open: the callback gets an error and nothing is paid.</summary>
		public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax,
			string requestId, string pricepointId, string testCurrency, FacebookDelegate callback)
		{
			Answer(callback, null);
		}
	}

	/// <summary>A v7 result: its text, or a "not available" error when the text is null.</summary>
	sealed class Result : IGraphResult, IAppRequestResult
	{
		readonly string _text;

		public Result(string text)
		{
			_text = text;
		}

		/// <summary>The text, or the error as the Graph API words it, {"error":{"message":...}}.</summary>
		public string RawResult
		{
			get
			{
				if (_text != null)
				{
					return _text;
				}
				Dictionary<string, object> inner = new Dictionary<string, object>();
				inner["message"] = NotAvailable;
				return MiniJSON.Json.Construct("error", inner);
			}
		}
	}
}

/// <summary>The v6 result of a Facebook call: its text and its error (null when none).</summary>
public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public enum HttpMethod
{
	GET,
	POST,
	DELETE
}

/// <summary>The v6 Open Graph action of a request (send, ask for, turn); the code only passes null.</summary>
public sealed class OGActionType
{
	OGActionType()
	{
	}
}

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);
}

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string RawResult { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}
}
