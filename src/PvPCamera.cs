/*
 * Places and zooms an IsoCamera for PvP screens, with one set of framing values per Mode (setup,
 * searching, battle). Where the camera lands between each framing's min and max values depends on
 * the screen aspect ratio, clamped between 4:3 and 16:9. A small state machine, ticked by the game
 * scheduler, snaps the camera into place in Idle. When the mode changes, it switches to
 * Transition, which requests an animated move and returns to Idle once zoom and position are close
 * to the target.
 */
using System;

using UnityEngine;

namespace Bellanor
{
    public class PvPCamera : MonoBehaviour
    {
        /// <summary>
        /// Framing endpoints. The max values apply at 4:3 and the min values at 16:9, because
        /// aspectRatioPercent is 1 at 4:3 and 0 at 16:9.
        /// </summary>
        [Serializable]
        public struct Position
        {
            public float minZoom;
            public float maxZoom;
            public Vector3 minPos;
            public Vector3 maxPos;
        }

        /// <summary>
        /// Invalid is the default value of _mode, so the first assignment of any other mode always
        /// counts as a change.
        /// </summary>
        public enum Mode : int
        {
            Invalid,
            Setup,
            Searching,
            Battle
        }

        public IsoCamera isoCamera;
        public Position setup;
        public Position searching;
        public Position battle;


        private float minAspectRatio = 4.0f / 3.0f; // 1.333 4/3
        private float maxAspectRatio = 16.0f / 9.0f; // 1.77 16/9

        /// <summary>
        /// Set by the mode setter and cleared when Transition starts. Both states poll it every
        /// update.
        /// </summary>
        private bool _hasModeChanged;
        private Mode _mode;
        /// <summary>
        /// The framing currently in use, copied from the public field that matches the mode. Being
        /// a struct, it does not follow later edits to those fields.
        /// </summary>
        private Position _pos;

        private PvPCameraMachine _machine;

        public Mode mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode != value)
                {
                    _hasModeChanged = true;
                    _mode = value;
                    // Invalid has no case, so switching to it keeps the previous framing but still
                    // flags a change.
                    switch (mode)
                    {
                        case Mode.Setup:
                            _pos = setup;
                            break;
                        case Mode.Searching:
                            _pos = searching;
                            break;
                        case Mode.Battle:
                            _pos = battle;
                            break;
                    }
                }
            }
        }

        private float aspectRatio
        {
            get
            {
                // Screen ratio clamped to [1.333, 1.778]. For example, 2560x1080 gives 2.37 and
                // clamps to 1.778, while a 5:4 screen at 1.25 is raised to 1.333.
                return Math.Max(minAspectRatio, Math.Min(maxAspectRatio, (float)Screen.width / (float)Screen.height));
            }
        }

        private float aspectRatioPercent
        {
            get
            {
                // Maps the clamped ratio onto 1..0. At 4:3 the result is 1, at 16:9 it is 0, and
                // at 16:10 (1.6) it is |0.6 - 1| = 0.4.
                return Math.Abs((aspectRatio - minAspectRatio) / (maxAspectRatio - minAspectRatio) - 1);
            }
        }

        private void Awake()
        {
            // Awake starts from the setup framing while _mode is still Invalid.
            _pos = setup;
            _machine = new PvPCameraMachine("PvPCamera", this);
            // Entering Idle places the camera at the wanted position and zoom straight away, with
            // no animation.
            _machine.TransitionTo(new Idle());
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
        }

        private void OnDestroy()
        {
            // OnDestroy stops the machine only if it is running, and unregisters UpdateFsm only
            // while Game.instance still exists.
            if (_machine.started)
            {
                _machine.Stop();
            }
            if (Game.instance != null)
            {
                Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
            }
        }

        private void UpdateFsm()
        {
            if (_machine.started)
            {
                _machine.Update();
            }
        }

        private Vector3 GetWantedPos()
        {
            var percent = aspectRatioPercent;
            // Linear blend on each axis. With percent 0.4, minPos.x 0 and maxPos.x 10, posX is 0.4
            // * 10 + 0 = 4.
            var posX = percent * (_pos.maxPos.x - _pos.minPos.x) + _pos.minPos.x;
            var posY = percent * (_pos.maxPos.y - _pos.minPos.y) + _pos.minPos.y;
            var posZ = percent * (_pos.maxPos.z - _pos.minPos.z) + _pos.minPos.z;
            return new Vector3(posX, posY, posZ);
        }

        private float GetWantedZoom()
        {
            var percent = aspectRatioPercent;
            var zoom = percent * (_pos.maxZoom - _pos.minZoom) + _pos.minZoom;
            return zoom;
        }

        private class PvPCameraMachine : Machine
        {
            public PvPCamera cam;

            public PvPCameraMachine(string name, PvPCamera cam) : base(name)
            {
                this.cam = cam;
            }
        }

        private class PvPCameraState : State
        {
            public PvPCameraState()
            {
            }

            public PvPCamera cam
            {
                get
                {
                    // The cast requires the state to run inside a PvPCameraMachine.
                    return (Machine as PvPCameraMachine).cam;
                }
            }
        }

        private class Idle : PvPCameraState
        {
            public Idle()
            {
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                Vector3 wantedPos = cam.GetWantedPos();
                // Only x and y of the wanted position are applied; z is not passed to the camera.
                cam.isoCamera.SetPosition(wantedPos.x, wantedPos.y);
                float wantedZoom = cam.GetWantedZoom();
                cam.isoCamera.SetZoom(wantedZoom);
            }

            protected override Result Update()
            {
                if (cam._hasModeChanged)
                {
                    return Result.TransitionTo(new Transition());
                }
                // While idle, the camera lock is forced on every frame.
                cam.isoCamera.ForceCameraLock = true;
                return Result.Continue;
            }
        }

        private class Transition : PvPCameraState
        {
            private Vector3 _targetV3;
            private float _targetZoom;

            public Transition()
            {
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);

                // Clearing the flag on entry means a mode change during the move is caught by the
                // next Update, which restarts Transition toward the new target.
                cam._hasModeChanged = false;
                // The target is computed once on entry; later screen size changes do not alter it
                // until the next Transition.
                _targetV3 = cam.GetWantedPos();
                _targetZoom = cam.GetWantedZoom();
                cam.isoCamera.SetWantedZoomAndPosition(_targetZoom, _targetV3.x, _targetV3.y, -1);
            }

            protected override Result Update()
            {
                if (cam._hasModeChanged)
                {
                    return Result.TransitionTo(new Transition());
                }
                // The move counts as arrived when zoom is within 0.02 and the x/y of localPosition
                // are within 0.05 of the target.
                if (Utils.InaccurateEquals(cam.isoCamera.zoom, _targetZoom, .02f) &&
                    Utils.InaccurateEquals((Vector2)cam.isoCamera.localPosition, (Vector2)_targetV3, .05f))
                {
                    return Result.TransitionTo(new Idle());
                }
                return Result.Continue;
            }
        }
    }
}
