/*
 * Downloads one URL at a time with Unity's WWW and passes the finished request to a callback. Load
 * registers the machine's update with the game scheduler and enters LoadAsset. That state polls
 * isDone each frame, stops the machine once the download finishes, and fires the callback as it
 * leaves. The stop handler then unregisters both the update and itself, so the loader can be used
 * again.
 */
using UnityEngine;
using System;

namespace Bellanor
{
    public class WebAssetLoader
    {
        private Machine _fsmLoader;

        public WebAssetLoader()
        {
            _fsmLoader = new Machine("WebAssetLoader");
        }

        public void Load(string url, Action<WWW> callback)
        {
            // A Load call made while a download is running is ignored, and its callback never
            // fires.
            if (!_fsmLoader.started)
            {
                Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
                _fsmLoader.onStop += OnLoaderStop;
                _fsmLoader.TransitionTo(new LoadAsset(url, callback));
            }
        }

        private void OnLoaderStop(object sender, Machine.EventArgs e)
        {
            _fsmLoader.onStop -= OnLoaderStop;
            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
        }

        private void UpdateFsm()
        {
            if (_fsmLoader.started)
            {
                _fsmLoader.Update();
            }
        }

        //states

        private class LoadAsset : State
        {
            private WWW _loader;
            private string _url;
            private Action<WWW> _callback;

            public LoadAsset(string url, Action<WWW> callback)
            {
                _url = url;
                _callback = callback;
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                _loader = new WWW(_url);
            }

            protected override Result Update()
            {
                if (_loader.isDone)
                {
                    // Stopping the machine leaves this state, which fires the callback and then
                    // triggers OnLoaderStop.
                    return Result.Stop;
                }

                return Result.Continue;
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);
                // The callback receives the WWW once isDone is true; isDone is the only thing this
                // state checks.
                Utils.Fire(_callback, _loader);
            }
        }
    }
}
