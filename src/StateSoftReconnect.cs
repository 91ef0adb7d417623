/*
 * Retries the server connection after an involuntary drop while playing; Game's disconnect
 * handling enters it with the original event. It shows the connection error popup on entry and
 * tears down the game and user, without going to login, on the sixth update. After that it starts
 * a new connection every half second while Disconnected. A connection that opens sends the game to
 * StateLogin; once retries run out, it resets the reconnect flags and shuts down to login with the
 * original error.
 */
using UnityEngine;

namespace Bellanor
{
    public class StateSoftReconnect : State
    {
        /// <summary>
        /// Attempts run with _numtry 0 to 9, so there are up to ten connects. At 9 the popup is
        /// removed before the last try, and above 9 the state gives up.
        /// </summary>
        private const int MAX_RETRY = 9;
        private int _numFrame = 0;
        private bool _shutDown = false;
        private float _timer = 0;
        private int _numtry = 0;
        private Game.ServerDisconnectedEvent _error;
        private OKPopupControl _popUpControl;

        public StateSoftReconnect(Game.ServerDisconnectedEvent e)
        {
            _error = e;
        }

        protected override void TransitionIn(State previous)
        {
            _popUpControl = Bootstrap.instance.ShowConnectionErrorPopup(_error.previousState, Game.ServerDisconnectedEvent.DISCONNECTED_WHILE_PLAYIING);
        }

        protected override void TransitionOut(State next)
        {
        }

        protected override Result Update()
        {
            _numFrame++;
            if (_numFrame > 5 && !_shutDown)
            {
                Game.instance.ShutDownGameAndUser(false, false);
                _shutDown = true;
            }

            _timer += Time.deltaTime;
            // _timer counts from entry and resets only after a connect attempt, so the first
            // attempt can follow the shutdown at once. While Connecting nothing happens and the
            // timer keeps growing.
            if (_shutDown && _timer > .5f)
            {
                if (Game.instance.serverState == Game.ServerSocketState.Disconnected)
                {
                    if (_numtry == MAX_RETRY)
                    {
                        WindowManager.instance.RemovePopupWindow(_popUpControl);
                    }

                    if (_numtry > MAX_RETRY)
                    {
                        WindowManager.instance.stacksManager.systemStack.RemoveAllWindow();
                        Game.instance.relogging = false;
                        Game.instance.trySoftReconnect = false;
                        Game.instance.ShutDownGameAndUser(false, true, _error);
                    }
                    else
                    {
                        Game.instance.ServerConnect();
                        _timer = 0f;
                        _numtry++;
                    }
                }
                else if (Game.instance.serverState == Game.ServerSocketState.Connected)
                {
                    // A reconnected socket goes through the full login state, since the user was
                    // shut down above; the reconnecting popup has done its part.
                    WindowManager.instance.RemovePopupWindow(_popUpControl);
                    Game.instance.gameMachine.TransitionTo<StateLogin>();
                }
            }

            return Result.Continue;
        }
    }
}
