/*
 * Runs the login flow through a nested state machine that StateLogin creates on entry, steps from
 * its own Update and disposes on exit. The nested steps run in this order: authentication manager
 * setup, optional start or developer options popups, loading manager initialization, server
 * connection with retry, automatic authentication, server sign-in, static data loading, and player
 * data plus bundle loading. After the last step the game machine moves to StatePlay. Each nested
 * step keeps the parent so it can reach the shared login view and report status text. On failure a
 * dialog is shown, and closing it disconnects from the server.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;


namespace Bellanor
{
	public class StateLogin : State
	{
		/// <summary>
		/// Login view that the nested steps reach through the parent. It is null when entry came
		/// from a soft reconnect that skipped view setup, and in that case SetStatus does nothing.
		/// </summary>
		ViewLogin _viewLogin;
		/// <summary>
		/// Nested machine for the login steps. TransitionIn creates it, and TransitionOut stops it,
		/// disposes it and clears it.
		/// </summary>
		Machine _internalMachine;
		
		protected override void TransitionIn(State previous)
		{
			// Releases assets that are no longer referenced before login loading starts.
			Resources.UnloadUnusedAssets();

			// The view is set up again unless the previous state is StateSoftReconnect and
			// Game.instance.trySoftReconnect is set. Both conditions must hold to skip it.
			bool doInitViewLogin = !(previous is StateSoftReconnect) || !Game.instance.trySoftReconnect;
			
			if (doInitViewLogin)
			{
				// A fresh login expects no live server socket.
				Debug.Assert(Game.instance.serverState == Game.ServerSocketState.Disconnected);
				
				// Reuses an existing login view or creates one, and calls Reset on it in either
				// case.
				_viewLogin = Game.instance.views.GetView<ViewLogin>();
				if (_viewLogin == null)
				{
					_viewLogin = Game.instance.views.ViewCreate<ViewLogin>();
				}
				_viewLogin.Reset();
			}

			_internalMachine = new Machine("Login");
			// Init is always the first nested step.
			_internalMachine.TransitionTo(new Init(this));
		}

		protected override void TransitionOut(State next)
		{
			_internalMachine.Stop();
			_internalMachine.Dispose();
			_internalMachine = null;
			
			// Unless the game is exiting, the login view becomes the override fade-in view for the
			// next layout transition.
			if (!Game.instance.exiting && _viewLogin != null)
			{
				Game.instance.views.SetOverrideTransitionFadeInView(_viewLogin);
			}

			_viewLogin = null;
		}
		
		protected override Result Update()
		{
			_internalMachine.Update();
			return Result.Continue;
		}
		
		public void SetStatus(string text, float progress) 
		{
			if(_viewLogin == null)
			{
				return;
			}
			
			// A progress of exactly zero shows the text alone with the slider hidden, through the
			// one-argument overload. Any other value, for example 0.4, shows the slider at that
			// value along with the text.
			if(progress != 0)
			{
				_viewLogin.EnableSlider(true);
				_viewLogin.SetSliderValue(progress);
				_viewLogin.SetStatusText(text);
			}
			else
			{
				SetStatus(text);	
			}
		}

		public void SetStatus(string text)
		{
			if (_viewLogin == null)
			{
				return;
			}
			
			_viewLogin.EnableSlider(false);
			_viewLogin.SetStatusText(text);
		}

		/// <summary>
		/// First nested step. It initializes the authentication manager only when it is not already
		/// initialized, then calls GotoNextState, either at once or later as the Init callback.
		/// </summary>
		public class Init : State
		{
			StateLogin parent;
			
			public Init(StateLogin parent)
			{
				this.parent = parent;
			}
			protected override void TransitionIn(State previous)
			{
				if (!AuthenticationManager.instance.initialized)
				{
					AuthenticationManager.instance.Init(GotoNextState);
				}
				else
				{
					GotoNextState();
				}
			}
			private void GotoNextState()
			{
				// A relog skips every options popup and goes straight to loading. The flag is
				// cleared so the next login goes through the option choices again.
				if (Game.instance.relogging)
				{
					Game.instance.relogging = false;

					Machine.TransitionTo(new InitializeLoadingManager(parent));
				}
				else if (Bootstrap.instance.buildSettings.IsDevVersion())
				{
					// Developer builds go to the developer options popup instead of the start
					// options.
					Machine.TransitionTo(new ShowDevOptions(parent));
				}
				else
				{
					Machine.TransitionTo(new ShowStartOptions(parent));
				}
			}
		}

		/// <summary>
		/// Shows the start options popup. On the first entry only, it skips the popup when Facebook
		/// authentication reports the device as already logged in.
		/// </summary>
		public class ShowStartOptions : State
		{
			StateLogin parent;
			ControlStartOptions _controlStartOptions;

			public ShowStartOptions(StateLogin parent)
			{
				this.parent = parent;
			}
			
			/// <summary>
			/// Static, so its value is shared by every instance. After the first entry it stays
			/// false for the rest of the process, and every later entry shows the popup.
			/// </summary>
			static bool _firstStart = true;
			protected override  void TransitionIn(State previous)
			{
				var facebookAuth = AuthenticationManager.instance.Get<AuthenticationFacebook>();
				if (_firstStart && facebookAuth != null && facebookAuth.IsDeviceLogged())
				{
					// Makes the Facebook authentication the manager's default before loading
					// starts.
					AuthenticationManager.instance.SetDefault(facebookAuth);
					Machine.TransitionTo(new InitializeLoadingManager(parent));
				}
				else
				{
					_controlStartOptions = parent._viewLogin.ShowStartOptions();
					_controlStartOptions.onClose += OnControlStartOptionsClose;
				}
				_firstStart = false;
			}

			protected override void TransitionOut(State next)
			{
				// This is null when the Facebook shortcut was taken, because no popup was shown.
				if (_controlStartOptions != null)
				{
					_controlStartOptions.onClose -= OnControlStartOptionsClose;
				}
			}

			public void OnControlStartOptionsClose(ControlStartOptions pupup)
			{
				// The popup's showDevOption flag leads to the developer options; otherwise loading
				// begins.
				if (pupup.showDevOption)
				{
					Machine.TransitionTo(new ShowDevOptions(parent));
				}
				else
				{
					Machine.TransitionTo(new InitializeLoadingManager(parent));
				}
			}
		}
		/// <summary>
		/// Shows the developer options popup. Closing it always moves on to loading.
		/// </summary>
		public class ShowDevOptions : State
		{
			StateLogin parent;
			ControlDevOptions _popup;
			
			public ShowDevOptions(StateLogin parent)
			{
				// The debug console is turned on when this step is constructed, before it is
				// entered.
				DebugConsole.instance.Active = true;
				this.parent = parent;
			}
			
			protected override void TransitionIn(State previous)
			{
				_popup = parent._viewLogin.ShowControlDevOptions();
				_popup.onClose += OnControlDevOptionsClose;
			}
			
			protected override void TransitionOut(State next)
			{
				_popup.onClose -= OnControlDevOptionsClose;
				_popup = null;
			}
			
			private void OnControlDevOptionsClose(ControlDevOptions popup)
			{
				Machine.TransitionTo(new InitializeLoadingManager(parent));
			}
		}

		/// <summary>
		/// Starts the loading manager against the data server and polls until it reports
		/// Initialized, then moves on to the server connection.
		/// </summary>
		public class InitializeLoadingManager : State
		{
			StateLogin parent;

			public InitializeLoadingManager(StateLogin parent)
			{
				this.parent = parent;
				// Loading analytics begin in the constructor, before TransitionIn runs.
				Analytics.BeginLoading();
			}
			
			protected override void TransitionIn(State previous)
			{
				// The base address is the data server address with a slash appended. Quality is
				// high, and Game's clearBundlesCache flag is passed through.
				LoadingManager.instance.Initialize(string.Format("{0}/", Game.instance.dataServerAddress),  LoadingQuality.high, Game.instance.clearBundlesCache);
			}
			
			protected override Result Update()
			{
				// Polled on each update until the manager's state reads Initialized.
				if (LoadingManager.instance.state == LoadingManager.ManagerState.Initialized)
				{
					return Result.TransitionTo(new ConnectToServer(parent));
				}

				return Result.Continue;
			}
		}

		/// <summary>
		/// Connects to the game server and, after a disconnect, tries again once a fixed delay has
		/// passed. It moves to Auth once connected.
		/// </summary>
		public class ConnectToServer : State
		{
			/// <summary>
			/// Seconds to wait after a disconnect before the next connect attempt.
			/// </summary>
			const float TRY_RECONNECT_TIME = 3f;

			StateLogin parent;
			bool tryReconnect;
			float tryReconnectTimer;

			public ConnectToServer(StateLogin parent)
			{
				this.parent = parent;
				// The connecting status is shown as soon as the step is built.
				parent.SetStatus(Game.instance.text.GetText("connecting"));
			}

			protected override void TransitionIn(State previous)
			{
				// When already connected, it proceeds immediately and never subscribes, so the
				// unsubscribes in TransitionOut remove nothing.
				if (Game.instance.serverState == Game.ServerSocketState.Connected)
				{
					OnConnected(null, null);
				}
				else
				{
					// Handlers are attached before ServerConnect, so an event raised during that
					// call still reaches them.
					Game.instance.OnConnected += OnConnected;
					Game.instance.OnDisconnected += OnDisconnected;
					Game.instance.ServerConnect();
				}
			}

			protected override void TransitionOut(State next)
			{
				Game.instance.OnConnected -= OnConnected;
				Game.instance.OnDisconnected -= OnDisconnected;
			}

			protected override Result Update()
			{
				// A disconnect arms a timer that adds up Time.deltaTime. Once the total passes
				// three seconds, the timer resets, the flag clears and a single new connect is
				// made. The next disconnect arms the timer again.
				if (tryReconnect)
				{
					tryReconnectTimer += Time.deltaTime;
					if(tryReconnectTimer > TRY_RECONNECT_TIME)
					{
						tryReconnectTimer = 0;
						tryReconnect = false;
						Debug.Assert(Game.instance.serverState == Game.ServerSocketState.Disconnected);
						Game.instance.ServerConnect();
					}
				}
				return Result.Continue;
			}

			void OnDisconnected(object sender, Game.ServerDisconnectedEvent e)
			{
				tryReconnect = true;
			}

			void OnConnected(object sender, Game.ServerConnectedEvent e)
			{
				// Transitions from inside the event callback instead of returning a Result.
				Machine.TransitionTo(new Auth(parent));
			}
		}
		
		/// <summary>
		/// Runs automatic authentication. On success it saves the current authentication as the
		/// default and moves on to the server sign-in step.
		/// </summary>
		public class Auth : State
		{
			StateLogin parent;
			
			public Auth(StateLogin parent)
			{
				this.parent = parent;
			}

			protected override void TransitionIn(State previous)
			{
				AuthenticationManager.instance.AutoAuthentication(OnAuthenticationResult);
			}

			void OnAuthenticationResult(Authentication authentication)
			{
				// Checks the manager's current authentication, not the callback argument.
				if (AuthenticationManager.instance.currentAuthentication.state == Authentication.AuthenticationState.Success)
				{
					AuthenticationManager.instance.SaveCurrentAuthenticationAsDefault();
					Machine.TransitionTo(new Login(parent));
				}
				else
				{
					// On failure no transition is made here. Closing the dialog disconnects from
					// the server.
					OKPopupControl.ShowDialog
					(
						Game.instance.text.GetText("invalid_account"), 
						() =>
						{
							Game.instance.ServerDisconnect(true, 0);
						}
					);
				}
			}
		}

		/// <summary>
		/// Sends the server login for the current authentication, then waits for either a sign-in
		/// event or a sign-in error event from the server dispatcher.
		/// </summary>
		public class Login : State
		{
			/// <summary>
			/// Reason strings compared against SignInErrorEvent.reason. Only the server-down,
			/// version and locked reasons get their own dialogs. Any other reason, including the
			/// first three listed here, gets the invalid account dialog.
			/// </summary>
			const string errorInvalidAuth = "invalidAuthType";
			const string errorInvalidUser = "invalidAuthUser";
			const string errorInvalidPassword = "invalidAuthPassword";
			const string errorServerDown = "serverDown";
			const string errorInvalidVersion = "errorInvalidVersion";
			const string errorAccountLocked = "errorAccountLocked";
			
			StateLogin parent;
			string _playerLoginName;
			
			public Login(StateLogin parent)
			{
				this.parent = parent;
			}
			
			protected override void TransitionIn(State previous)
			{
				Debug.Assert(AuthenticationManager.instance.currentAuthentication != null);
				// Both listeners are registered before SendServerLogin so the reply is heard, and
				// TransitionOut removes them.
				Game.instance.serverEventDispatcher.AddListener<SignInEvent>(OnSignInEvent);
				Game.instance.serverEventDispatcher.AddListener<SignInErrorEvent>(OnSignInErrorEvent);
				AuthenticationManager.instance.currentAuthentication.SendServerLogin();
				
				parent.SetStatus(Game.instance.text.GetText("loading_game"));
			}
			
			protected override void TransitionOut(State next)
			{
				Game.instance.serverEventDispatcher.RemoveListener<SignInEvent>(OnSignInEvent);
				Game.instance.serverEventDispatcher.RemoveListener<SignInErrorEvent>(OnSignInErrorEvent);
			}

			void OnSignInEvent(object sender, NetworkEventDispatcher.EventArgs e)
			{
				// The event goes on to the loading steps, which use its server version and its
				// asynchronous player loading.
				SignInEvent signInEvent = e.evt as SignInEvent;

				Machine.TransitionTo(new LoadStaticData(parent, signInEvent));
			}

			void OnSignInErrorEvent(object sender, NetworkEventDispatcher.EventArgs e)
			{
				// Clears the status line before any error dialog is shown.
				parent.SetStatus(string.Empty);
				SignInErrorEvent signInError = e.evt as SignInErrorEvent;
				if(signInError.reason == errorServerDown)
				{
					string errorDesc;
					// An estimateTime of zero shows the plain server-down text. Any other value is
					// formatted into the server_down_back_in_x_min text.
					if(signInError.estimateTime == 0)
					{
						errorDesc = Game.instance.text.GetText("server_down");
					}
					else
					{
						errorDesc = string.Format(Game.instance.text.GetText("server_down_back_in_x_min"), signInError.estimateTime);
					}
					OKPopupControl.ShowDialog
					(
						errorDesc, 
						OnDlgConnectServerFailed
					);
				}
				else if(signInError.reason == errorInvalidVersion)
				{
					OKPopupControl.ShowDialog
						(
							Game.instance.text.GetText("invalid_client_version"), 
							OnDlgConnectServerFailed
						);
				}
				else if (signInError.reason == errorAccountLocked)
				{
					OKPopupControl.ShowDialog
					(
						Game.instance.text.GetText("account_under_review"), 
						OnDlgConnectServerFailed
					);
				}
				else
				{
					OKPopupControl.ShowDialog
						(
							Game.instance.text.GetText("invalid_account"), 
							OnDlgLoginFailedClose
						);
				}
			}
			
			/// <summary>
			/// Used only for unrecognized reasons. It logs the authentication out before
			/// disconnecting, while the server-side failures only disconnect.
			/// </summary>
			void OnDlgLoginFailedClose()
			{
				AuthenticationManager.instance.Logout();
				Game.instance.ServerDisconnect(true, 0);
			}
			
			void OnDlgConnectServerFailed()
			{
				Game.instance.ServerDisconnect(true, 0);
			}
		}
		
		/// <summary>
		/// Loads static data for the server version reported at sign-in. Once that is loaded, it
		/// requests bundle level 0 and moves on to player data.
		/// </summary>
		public class LoadStaticData : State
		{
			StateLogin	_parent;
			SignInEvent _signInEvent;

			public LoadStaticData(StateLogin parent, SignInEvent signInEvent)
			{
				_parent = parent;
				_signInEvent = signInEvent;
			}

			protected override void TransitionIn(State previous)
			{
				LoadingManager.instance.LoadStaticData(_signInEvent.serverVersion);
			}
			
			protected override Result Update()
			{
				if (LoadingManager.instance.IsStaticDataLoaded())
				{
					LoadingManager.instance.RequestBundleLevel(0);
					return Result.TransitionTo(new LoadPlayerData(_parent, _signInEvent));
				}
				return Result.Continue;
			}
		}

		/// <summary>
		/// Steps the sign-in event's asynchronous player loading until it is done, then forces the
		/// front bundles the player needs. It then waits for every requested bundle while updating
		/// the status, and finally switches the game machine to StatePlay.
		/// </summary>
		public class LoadPlayerData : State
		{
			StateLogin parent;
			bool _isLoadingInstall;
			SignInEvent _signInEvent;

			/// <summary>
			/// These localized texts are read when the step is constructed.
			/// </summary>
			string _loadingGameText = Game.instance.text.GetText("loading_game");
			string _loadingInstallText = Game.instance.text.GetText("loading_install");
			string _loadingShopText = Game.instance.text.GetText("loading_shop");

			public LoadPlayerData(StateLogin parent, SignInEvent signInEvent)
			{
				this.parent = parent;
				_signInEvent = signInEvent;
				_isLoadingInstall = false;
			}

			protected override void TransitionIn(State previous)
			{
				_signInEvent.BeginAsyncLoading();
			}

			protected override Result Update()
			{
				if (_signInEvent != null)
				{
					_signInEvent.Update();
				}

				if (_signInEvent != null && _signInEvent.done)
				{
					// Cleared so this branch runs only once. Later updates fall through to the
					// bundle-wait branches.
					_signInEvent = null;

					// A level 1 player gets two fixed front bundles. Higher levels get front
					// bundles for unlocked customers and workers, plus a sprite bundle for every
					// module.
					if (Game.instance.user.Level == 1)
					{
						LoadingManager.instance.ForceLoadAssetBundle("blacksmith_front", typeof(GameObject));
						LoadingManager.instance.ForceLoadAssetBundle("garreth_front", typeof(GameObject));
					}
					else
					{
						foreach (Customer customer in Game.instance.user.Customers)
						{
							if (!customer.isLocked)
							{
								LoadingManager.instance.ForceLoadAssetBundle(((string)(customer.Uid) + "_front"), typeof(GameObject));
							}
						}
					
						foreach (Worker worker in Game.instance.user.Workers)
						{
							if (worker.isUnlocked)
							{
								LoadingManager.instance.ForceLoadAssetBundle(worker.data.uid + "_front", typeof(GameObject));
							}
						}

						foreach (Module module in Game.instance.user.Modules)
						{
							LoadingManager.instance.ForceLoadAssetBundle(module.Data.uid, typeof(Sprite));
						}
					}

	
					// After the forced loads, bundles up to the player's level are requested.
					LoadingManager.instance.RequestBundleLevel((int)(Game.instance.user.Level));
				}

				else if (LoadingManager.instance.AllRequestedBundleLoaded() && _signInEvent == null)
				{
					// Reached once player data is done and every requested bundle is loaded. The
					// game machine, not the nested machine, moves to StatePlay.
					parent.SetStatus(_loadingShopText);
					Game.instance.gameMachine.TransitionTo<StatePlay>();
				}
				else
				{
					switch(LoadingManager.instance.state)
					{
						case LoadingManager.ManagerState.LoadingFat:
						{
							parent.SetStatus(_loadingGameText);
							break;
						}
						case LoadingManager.ManagerState.Initialized:
						{
							if (LoadingManager.instance.isDownloadingBundle || _isLoadingInstall)
							{
								// Once a bundle download has been seen, _isLoadingInstall stays
								// true, so the install text and progress keep showing between
								// downloads.
								_isLoadingInstall = true;
								
								float loadingProgress = LoadingManager.instance.loadingBundleProgress;
								
								// Developer builds append the name of the bundle currently
								// loading.
								if (Bootstrap.instance.buildSettings.IsDevVersion() && (LoadingManager.instance.loadingBundle != null))
								{
									parent.SetStatus(string.Format("{0} - {1}", _loadingInstallText, LoadingManager.instance.loadingBundle.name), loadingProgress);
								}
								else
								{
									parent.SetStatus(_loadingInstallText, loadingProgress);
								}
							}
							else
							{
								if (Bootstrap.instance.buildSettings.IsDevVersion() && (LoadingManager.instance.loadingBundle != null))
								{
									parent.SetStatus(string.Format("{0} - {1}", _loadingGameText, LoadingManager.instance.loadingBundle.name));
								}
								else
								{
									parent.SetStatus(_loadingGameText);
								}
							}
							break;
						}
						default:
							break;
					}
				}

				return Result.Continue;
			}
			
			void OnLoadingManagerShutdown()
			{
				Game.instance.ServerDisconnect(false, 0);
			}
		}
	}//class

}//namespace
