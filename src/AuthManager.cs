/*
 * AuthManager keeps a registry of Auth providers, initializes them one after another, picks and
 * stores a preferred provider, and sends the server requests for authorize, link and unlink. Init
 * registers the providers and then walks a copy of the list. AsyncInitAuth takes the next provider
 * and calls its Init, and AsyncInitTrySilentSignin may sign it in silently before control loops
 * back. The stored callback fires once the list is empty. The init, link and unlink chains share
 * the _asyncAuth slot and one ServerCommand; each subscribes a response handler before sending,
 * and that handler unsubscribes itself. AuthMiniclip and AuthU77 get an id and token from the
 * hosting page through Application.ExternalEval and a Bootstrap event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;


namespace Bellanor {

	// This class handles logging with one or more authentication services.
	// A list of authentication services is registered at initialization
	// allowing the game to independently manage each individual login status.
	public class AuthManager : MonoBehaviour {

		/// <summary>
		/// Sprites searched by GetAuthSprite; the providers' GetIcon overrides look up their icon
		/// here by sprite name.
		/// </summary>
		public List<Sprite> _authSprites;

		/// <summary>
		/// Linear search on Sprite.name that returns the first match, or null when nothing matches,
		/// so a duplicated name resolves to whichever sprite comes first in the list.
		/// </summary>
		public Sprite GetAuthSprite(string name){
			foreach(var s in _authSprites)
				if(s.name == name)
					return s;
			return null;
		}

		/// <summary>
		/// Set in Awake and cleared by Shutdown; the Auth subclasses below reach their sprites
		/// through it, so Awake must have run before GetIcon is called.
		/// </summary>
		public static AuthManager instance{ get; private set; }

		/// <summary>
		/// Becomes true only after the init chain has visited every registered provider, and false
		/// again in DeInit.
		/// </summary>
		public bool initialized{ get; private set; }

		public const string COOKIE_CURRENT_TYPE = "loginTypeName";

		/// <summary>
		/// Provider handled by the running async chain, whether init, link or unlink; the asserts
		/// in Init, Link and UnLink check that no other chain holds it.
		/// </summary>
		Auth _asyncAuth;
		/// <summary>
		/// Working copy of _auths, consumed from the front during Init; null whenever no init chain
		/// is running.
		/// </summary>
		List<Auth> _asyncAuthList;

		/// <summary>
		/// Pending callbacks for the init, link and unlink chains; each is cleared before it is
		/// invoked, so the callback can start a new operation without tripping the asserts.
		/// </summary>
		System.Action _asyncAction;
		System.Action<Auth.LinkResult> _asyncLinkAction;
		System.Action<Auth.UnlinkResult> _asyncUnLinkAction;

		/// <summary>
		/// Name lookup used by GetAuth; RegisterAuth fills it together with _auths, which keeps
		/// registration order for the init chain and the sign-out loops.
		/// </summary>
		Dictionary<string, Auth> _nameToAuth = new Dictionary<string, Auth>();
		List<Auth> _auths = new List<Auth>();

		/// <summary>
		/// One ServerCommand reused for login, link and unlink; each response handler removes
		/// itself, so handlers don't pile up across calls.
		/// </summary>
		ServerCommand _command = new ServerCommand();

		public IEnumerable<Auth> Auths{
			get {return _auths;}
		}

		public event OnSignOutDelegate OnSignedOut;

		//
		// Life Cycle
		//

		public void Awake(){
			Debug.Assert(instance == null, "AuthManager already exist");
			instance = this;
		}

		public void Shutdown(){
			instance = null;
		}

		/// <summary>
		/// True if any provider flagged secure reports the user as linked; false when no provider
		/// is registered.
		/// </summary>
		public bool IsLinkedToSecureAuth(User user) {
			foreach(var auth in _auths) {
				if(auth.secure && auth.IsLinked(user)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sign-in state of the Play Games plugin seen on the previous frame, kept so a log line is
		/// written only when the state changes.
		/// </summary>
		bool m_isSignedIn = false;
		public void Update(){
			//very hack code, keeps Update() running on the auth class even though they are not Monobehaviors
			foreach(var auth in _auths) {		
				auth.Update();
			}	
			
			// Polled every frame; nothing is logged unless the value differs from the previous
			// frame.
			bool isSignedIn = Prime31.PlayGameServices.isSignedIn();
			if( m_isSignedIn != isSignedIn ) {
				m_isSignedIn = isSignedIn;
				Logger.Log(LogCategory.Authentication, "Prime31.PlayGameServices.isSignedIn changed.  isSignedIn:{0}", m_isSignedIn);
			}			
		}

		//
		// Init and DeInit
		//

		public void Init(System.Action onInitComplete){

			// Registration order is the init order and the order of every loop over _auths.
			// AuthAndroid is left out when isAmazon is set, so that build has no such provider in
			// the registry.
			RegisterAuth(new AuthFacebook());
			if (!BellanorNative.isAmazon)
			{
				RegisterAuth(new AuthAndroid());
			}
			RegisterAuth(new AuthDeviceId());
			RegisterAuth(new AuthKongregateMobile());
			RegisterAuth(new AuthDev());

			Debug.Assert(_asyncAuthList == null && _asyncAction == null && _asyncAuth == null, "async already in progress");

			_asyncAction = onInitComplete;
			// A copy, so the chain can remove entries without touching _auths.
			_asyncAuthList = new List<Auth>(_auths);
			AsyncInitAuth();
		}

		void AsyncInitAuth(){

			// End of the chain, reached after the last provider, or straight away if none is
			// registered.
			if(_asyncAuthList.Count == 0){
				foreach(var auth in _auths)
					Logger.Log(LogCategory.Authentication, "{0} Initialized: {1} {2}", auth.name, auth.initialized, auth.status);

				initialized = true;

				//this function is the last for the init chain
				var tempAction = _asyncAction;
				// State is cleared before the callback runs, so the callback can start another
				// async operation.
				_asyncAction = null;
				_asyncAuthList = null;
				_asyncAuth = null;
				tempAction();
			}
			else{
				// Takes providers from the front, so they initialize in registration order; each
				// provider's Init callback re-enters through AsyncInitTrySilentSignin.
				_asyncAuth = _asyncAuthList[0];
				_asyncAuthList.RemoveAt(0);

				Logger.Log(LogCategory.Authentication, "Initializing auths: {0}", _asyncAuth.name);
				//next call AsyncInitTrySilentSignin or call AsyncInitAuth directly if not initialized
				_asyncAuth.Init(AsyncInitTrySilentSignin);
			}
		}

		/// <summary>
		/// Silent sign-in is tried only for providers that finished init and set signInOnInit; in
		/// either case control returns to AsyncInitAuth for the next provider.
		/// </summary>
		void AsyncInitTrySilentSignin(){
			if(_asyncAuth.initialized && _asyncAuth.signInOnInit)
				_asyncAuth.SignIn(true, AsyncInitAuth);
			else
				AsyncInitAuth();
		}

		void RegisterAuth(Auth auth){
			// Dictionary.Add throws ArgumentException on a duplicate name, so calling Init a
			// second time without DeInit fails here on the first provider.
			_nameToAuth.Add(auth.name, auth);
			_auths.Add(auth);
		}

		/// <summary>
		/// Signs out the signed-in providers, shuts down all of them, then empties both registries
		/// so that a later Init can register fresh instances.
		/// </summary>
		public void DeInit(){
			Debug.Assert(_asyncAction == null, "operation in progress");

			foreach(var auth in _auths){
				if(auth.signedIn)
					auth.SignOut();

				auth.Shutdown();
			}

			_auths.Clear();
			_nameToAuth.Clear();
			initialized = false;
		}

		/// <summary>
		/// A null auth, such as the result of an unknown name passed to the string overload, leaves
		/// the stored preference unchanged; Flush writes the cookie at once.
		/// </summary>
		public void SetPreferedAuth(Auth auth){
			if (auth != null) {
				Game.instance.gameCookie.SetString (COOKIE_CURRENT_TYPE, auth.name);
				Game.instance.gameCookie.Flush ();
			}
		}

		public void SetPreferedAuth(string name){
			var auth = GetAuth(name);
			SetPreferedAuth(auth);
		}

		/// <summary>
		/// Returns null when the stored name matches no registered provider.
		/// </summary>
		public Auth GetPreferedAuth(){
			var name = Game.instance.gameCookie.GetString(COOKIE_CURRENT_TYPE, string.Empty);
			return GetAuth(name);
		}

		/// <summary>
		/// With isAmazon set, the device provider becomes preferred. Otherwise googleplay is chosen
		/// if it is already signed in or a silent sign-in succeeds, and device is chosen if not.
		/// The callback runs once in each branch, after the preference is saved.
		/// </summary>
		public void DetectPreferedAuth(System.Action callback){
			if (BellanorNative.isAmazon){
				SetPreferedAuth(GetAuth("device"));
				callback();
			}
			else{
				var googleplay = GetAuth("googleplay");
				if(googleplay.signedIn){
					SetPreferedAuth(googleplay);
					callback();
				}
				else{
					googleplay.SignIn(true, delegate(){
						
						if(googleplay.signedIn) {
							SetPreferedAuth(googleplay);
						}
						else{
							var dev = GetAuth("device");
							SetPreferedAuth(dev);
						}
						callback();
					});
				}
			}
		}

		/// <summary>
		/// Precondition: a preferred provider exists and is signed in. Its sign-in info is
		/// refreshed first, and LoginOnRefreshSignInInfo then builds and sends the Authorize
		/// request.
		/// </summary>
		public void Login(){
			Debug.Assert(GetPreferedAuth() != null && GetPreferedAuth().signedIn);

			GetPreferedAuth().RefreshSignInInfo(LoginOnRefreshSignInInfo);
		}

		void LoginOnRefreshSignInInfo(){
			// The common fields go in first, and then the provider adds its own credentials and
			// check values to the same dictionary, where Add throws on any key that is already
			// present.
			var serverParams = new Dictionary<string, object>();
			serverParams.Add("command", "Authorize");
			serverParams.Add("authType", GetPreferedAuth().name);
            serverParams.Add("version", Bootstrap.instance.buildSettings.GetVersion());
            serverParams.Add("os", SystemInfo.operatingSystem);
            serverParams.Add("device", SystemInfo.deviceModel);
			serverParams.Add("pId", Bootstrap.platform);
			serverParams.Add("platform", Application.platform.ToString());
            if (Bootstrap.instance.buildSettings.isAvazu)
            {
                serverParams.Add("isAvazu", true);
            }

			GetPreferedAuth().GetCommandParams(serverParams);
			GetPreferedAuth().GetCommandCheck(serverParams);

			_command.onServerResponseEvent += OnLoginResult;
			_command.ignorePrevCall = true;
			_command.Send(serverParams);
		}

		void OnLoginResult(){
			_command.onServerResponseEvent -= OnLoginResult;

			// Success means the response carried a SignInEvent; anything else, including no event
			// at all, reaches the provider as a failed login.
			var successLogin = _command.GetResponseEvent<SignInEvent>() != null;
			GetPreferedAuth().OnLogin(successLogin);
		}

		//
		//Link & Unlink
		//

		public void Link(Auth auth, System.Action<Auth.LinkResult> callback){
			// A provider that is not linkable gets NoLinkable and one that is not signed in gets
			// NotSignIn, both reported at once through LinkDone. Otherwise the request is sent
			// after the provider refreshes its sign-in info.
			Debug.Assert(_asyncAuth == null && _asyncLinkAction == null, "async op in progress");
			_asyncLinkAction = callback;
			_asyncAuth = auth;

			if(!_asyncAuth.linkable)
				LinkDone(Auth.LinkResult.NoLinkable);
			else if(!_asyncAuth.signedIn){
				LinkDone(Auth.LinkResult.NotSignIn);
			}
			else
				_asyncAuth.RefreshSignInInfo(LinkOnRefreshSignInInfo);
		}

		void LinkOnRefreshSignInInfo(){
			_command.onServerResponseEvent += OnServerLinkResponseEvent;
			var serverParams = new Dictionary<string, object>();	
			serverParams.Add("command", "LinkAccount");
			serverParams.Add("authType", _asyncAuth.name);
			_asyncAuth.GetCommandParams(serverParams);

			_command.Send(serverParams);
		}

		/// <summary>
		/// Maps the server's result string to a LinkResult. An unrecognised string gives Failed,
		/// and a missing LinkAccountResultEvent gives Cancelled.
		/// </summary>
		void OnServerLinkResponseEvent(){
			_command.onServerResponseEvent -= OnServerLinkResponseEvent;
			var evt = _command.GetResponseEvent<LinkAccountResultEvent>();
			if(evt != null){
				if(evt.result == "alreadyLinked"){

					// After a link, whether new or existing, the linked provider becomes preferred
					// unless the current preferred provider is secure. For example, if the
					// preferred provider is not secure, linking another provider switches the
					// preference to that one.
					if(GetPreferedAuth() != _asyncAuth && !GetPreferedAuth().secure)
						SetPreferedAuth(_asyncAuth);

					LinkDone(Auth.LinkResult.Linked);
				}
				else if(evt.result == "linkFailed")
					LinkDone(Auth.LinkResult.Failed);
				else if(evt.result == "cannotCreate")
					LinkDone(Auth.LinkResult.CannotCreate);
				else if(evt.result == "linkSucess"){

					if(GetPreferedAuth() != _asyncAuth && !GetPreferedAuth().secure)
						SetPreferedAuth(_asyncAuth);

					LinkDone(Auth.LinkResult.Success);
				}
				else
					LinkDone(Auth.LinkResult.Failed);
			}
			else
				LinkDone(Auth.LinkResult.Cancelled);
		}

		/// <summary>
		/// State is cleared before the callback is invoked, so the callback may start another link.
		/// </summary>
		void LinkDone(Auth.LinkResult result){
			var action = _asyncLinkAction;
			_asyncLinkAction = null;
			_asyncAuth = null;
			action(result);
		}

		public void UnLink(Auth auth, System.Action<Auth.UnlinkResult> callback){
			Debug.Assert(_asyncAuth == null && _asyncUnLinkAction == null, "async op in progress");
			_asyncUnLinkAction = callback;
			_asyncAuth = auth;

			// Fails at once with Error when the provider is not unlinkable or not signed in; no
			// server request is sent in that case.
			if(!_asyncAuth.unlinkable || !_asyncAuth.signedIn)
				UnLinkDone(Auth.UnlinkResult.Error);
			else{
				_command.onServerResponseEvent += OnServerUnLinkAccount;
				var serverParams = new Dictionary<string, object>();	
				serverParams.Add("command", "UnLinkAccount");
				serverParams.Add("authType", _asyncAuth.name);
				_asyncAuth.GetCommandParams(serverParams);

				_command.Send(serverParams);
			}
		}

		void OnServerUnLinkAccount(){
			_command.onServerResponseEvent -= OnServerUnLinkAccount;
			var evt = _command.GetResponseEvent<UnLinkAccountResultEvent>();

			// Only the exact result "unlinked" counts as success; a missing event, an empty result
			// or any other string gives Error.
			if(evt != null && !string.IsNullOrEmpty(evt.result) && evt.result == "unlinked")
				UnLinkDone(Auth.UnlinkResult.Success);
			else
				UnLinkDone(Auth.UnlinkResult.Error);
		}

		void UnLinkDone(Auth.UnlinkResult result){
			var action = _asyncUnLinkAction;
			_asyncUnLinkAction = null;
			_asyncAuth = null;
			action(result);		
		}

		//
		// Utility
		//

		public Auth GetAuth(string name){
			// Returns null for an unregistered name; a null name makes TryGetValue throw
			// ArgumentNullException.
			Auth result;
			if(_nameToAuth.TryGetValue(name, out result))
				return result;
			return null;
		}

		//normal user sign out
		public void SignOut(){
			// Signs out every provider, signed in or not, and makes device the preferred provider
			// before returning to the login screen.
			foreach(Auth auth in _auths)
				auth.SignOut();

			SetPreferedAuth("device");
			
			Game.instance.GotoLoginScreen();
		}

		//the signed in the most secure version of oneself (eg. user login via device first and then facebook)
		public void SetAuthAndGotoLoginScreen(Auth auth){

			// Every provider other than auth is signed out, while auth keeps its session and, if
			// it is not null, becomes preferred. A null auth signs out all providers and leaves
			// the preference as it was.
			foreach(var a in _auths){
				if (a != auth){
					a.SignOut();
				}
			}

			if(auth != null)
				SetPreferedAuth(auth);
		
			Game.instance.GotoLoginScreen();
		}

		/// <summary>
		/// Same sign-out and preference steps as SetAuthAndGotoLoginScreen, but ends with
		/// Game.instance.Relog instead of the login screen.
		/// </summary>
		public void Relog(Auth auth) {
			foreach(var a in _auths){
                if (a != auth){
					a.SignOut();
                }
			}

			if(auth != null)
				SetPreferedAuth(auth);

			Game.instance.Relog();
		}

		/// <summary>
		/// Signs out only the providers that are signed in and leaves the stored preference
		/// unchanged; the login screen is shown only when reboot is true.
		/// </summary>
		public void Logout(bool reboot) {
			foreach(var auth in _auths){
				if(auth.signedIn)
					auth.SignOut();
			}

			if(reboot)
				Game.instance.GotoLoginScreen();
		}
	}

	/// <summary>
	/// Secure provider that cannot sign out. Init completes at once, and sign-in asks the page
	/// through ExternalEval and waits for Bootstrap's miniclipInfoReceived event.
	/// </summary>
	public class AuthMiniclip : Auth{
		public string gameAuthToken{ get; private set; }

		public AuthMiniclip() : base("miniclip", Flags.CannotSignout | Flags.Secure){}

		protected override void AsyncInit(){

			//simulate an async call
			AsyncInitDone(true);			
		}

		public override void Shutdown(){

		}

		protected override void SignInAsync(bool silent){

			Bootstrap.instance.miniclipInfoReceived += onMiniclipUnityApi;

			Application.ExternalEval("initMiniclipUnityApi();");
		}

		/// <summary>
		/// The handler removes itself first, so each sign-in handles one reply. The reply must be
		/// JSON with an auth object holding user_id and access_token; empty input, a missing auth
		/// key or a non-object auth all fail with "invalid params".
		/// </summary>
		void onMiniclipUnityApi(string info){

			Bootstrap.instance.miniclipInfoReceived -= onMiniclipUnityApi;

			if (!string.IsNullOrEmpty(info))
			{
				var dict = Json.Deserialize(info) as Dictionary<string, object>;
				if (dict.ContainsKey("auth"))
				{
					var auth = dict["auth"] as Dictionary<string, object>;
					if (auth != null)
					{
						authId = auth["user_id"] as string;
						gameAuthToken = auth["access_token"] as string;
						
						SignInAsyncDone(true, "signed as "+ authUser);
					}
					else
					{
						SignInAsyncDone(false, "invalid params");	
					}	
				}
				else
				{
					SignInAsyncDone(false, "invalid params");		
				}
			}
			else
			{
				SignInAsyncDone(false, "invalid params");					
			}
		}
		
		public override void SignOut(){
		}

		public override void GetCommandParams (Dictionary<string, object> serverParams){
			serverParams.Add("userId", authId);
			serverParams.Add("gameAuthToken", gameAuthToken);
		}

		/// <summary>
		/// The user argument is not consulted: any signed-in session counts as linked.
		/// </summary>
		public override bool IsLinked(User user){
			if(signedIn){
				return true;
			}
			return false;
		}

		public override string GetDisplayName(){
			return "Miniclip";
		}

		public override Sprite GetIcon(){
			return AuthManager.instance.GetAuthSprite("icon_miniclip");
		}

		public override string ToString(){
			return string.Format("{0}", authId);
		}
	}

	/// <summary>
	/// Same flow as AuthMiniclip, except that the reply is a flat JSON object that must contain
	/// both user_id and game_auth_token.
	/// </summary>
	public class AuthU77 : Auth{
		public string gameAuthToken{ get; private set; }
		
		public AuthU77() : base("u77", Flags.CannotSignout | Flags.Secure){}
		
		protected override void AsyncInit(){
			
			//simulate an async call
			AsyncInitDone(true);			
		}
		
		public override void Shutdown(){
			
		}
		
		protected override void SignInAsync(bool silent){
			Bootstrap.instance.u77InfoReceived += onU77UnityApi;

			Application.ExternalEval("initU77UnityApi();");
		}

		void onU77UnityApi(string info){
			
			Bootstrap.instance.u77InfoReceived -= onU77UnityApi;
			
			if (!string.IsNullOrEmpty(info))
			{
				var auth = Json.Deserialize(info) as Dictionary<string, object>;
				if (auth.ContainsKey("user_id") && auth.ContainsKey("game_auth_token"))
				{
					authId = auth["user_id"] as string;
					gameAuthToken = auth["game_auth_token"] as string;
					
					SignInAsyncDone(true, "signed as "+ authUser);
				}
				else
				{
					SignInAsyncDone(false, "invalid params");		
				}
			}
			else
			{
				SignInAsyncDone(false, "invalid params");					
			}
		}
		
		public override void SignOut(){
		}
		
		public override void GetCommandParams (Dictionary<string, object> serverParams){
			serverParams.Add("userId", authId);
			serverParams.Add("gameAuthToken", gameAuthToken);
		}
		
		public override bool IsLinked(User user){
			if(signedIn){
				return true;
			}
			return false;
		}
		
		public override string GetDisplayName(){
			return "U77";
		}
		
		public override Sprite GetIcon(){
			return AuthManager.instance.GetAuthSprite("icon_u77");
		}
		
		public override string ToString(){
			return string.Format("{0}", authId);
		}
	}

}
