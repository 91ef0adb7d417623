// Stands in for the Facebook Unity SDK, both generations the code uses: one global FB with the v6
// calls (Login/Logout/AccessToken, FBResult callbacks, Canvas.Pay) and the v7 ones (Facebook.Unity
// result interfaces). Sign-in is inert: Init makes FB initialized, nobody is ever logged in, and every
// login, Graph, request or payment call answers its callback at once with a "not available" error.
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;

public static class FB
{
	internal const string NotAvailable = "Facebook is not available";

	static bool _initialized;

	/// <summary>True once Init has been called.</summary>
	public static bool IsInitialized
	{
		get { return _initialized; }
	}

	/// <summary>Never true: nobody can sign in here.</summary>
	public static bool IsLoggedIn
	{
		get { return false; }
	}

	/// <summary>The token of the signed-in user: empty, as nobody is signed in.</summary>
	public static string AccessToken
	{
		get { return ""; }
	}

	/// <summary>Marks the SDK initialized and calls onInitComplete at once.</summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
	{
		if (_initialized)
		{
			UnityEngine.Debug.LogWarning("FB.Init called more than once");
		}
		_initialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>The login dialog cannot open: the callback gets an error and nobody is logged in.</summary>
	public static void Login(string scope, FacebookDelegate callback)
	{
		Answer(callback);
	}

	/// <summary>Nobody is logged in, so there is no session to end.</summary>
	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		Answer(callback);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
	{
		if (callback != null)
		{
			callback(new FailedResult(NotAvailable));
		}
	}

	/// <summary>The v6 request dialog (action type, object id, filters, exclusions, maximum, data, title).</summary>
	public static void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters,
		string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		Answer(callback);
	}

	/// <summary>The v7 request dialog to chosen recipients.</summary>
	public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters,
		IEnumerable<string> excludeIds, int? maxRecipients, string data, string title,
		FacebookDelegate<IAppRequestResult> callback)
	{
		if (callback != null)
		{
			callback(new FailedResult(NotAvailable));
		}
	}

	static void Answer(FacebookDelegate callback)
	{
		if (callback != null)
		{
			callback(new FBResult(null, NotAvailable));
		}
	}

	public static class Canvas
	{
		/// <summary>The pay dialog cannot open: the callback gets an error and nothing is paid.</summary>
		public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax,
			string requestId, string pricepointId, string testCurrency, FacebookDelegate callback)
		{
			Answer(callback);
		}
	}

	/// <summary>A v7 result that carries only an error.</summary>
	sealed class FailedResult : IGraphResult, IAppRequestResult
	{
		readonly string _error;

		public FailedResult(string error)
		{
			_error = error;
		}

		/// <summary>The error as the Graph API words it, {"error":{"message":...}}.</summary>
		public string RawResult
		{
			get
			{
				Dictionary<string, object> inner = new Dictionary<string, object>();
				inner["message"] = _error;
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
