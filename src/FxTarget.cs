/*
 * Marks a UI or scene point that FxManager effects fly to, registering itself under targetName
 * while enabled. Emitters handed to it get OnFxTarget subscribed to a Playground event, which
 * plays the collision animation and fires the stored callback. Disabling unsubscribes every
 * emitter and forgets the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using ParticlePlayground;

namespace Bellanor
{
    public class FxTarget : MonoBehaviour
    {
        #region Static Properties
        /// <summary>
        /// Names FxManager looks up; a target's targetName must equal one of these for the matching
        /// effect to find it.
        /// </summary>
        public static string COINS_TARGET_NAME = "Coins";
        public static string GEMS_TARGET_NAME = "Gems";
        public static string CHEST_TARGET_NAME = "Chest";
        public static string STORE_MODULE_TARGET_NAME = "UpgradeShop";
        public static string ROULETTE_SPIN_TARGET_NAME = "RouletteSpins";
        #endregion

        #region Public Properties

        public Animation onFxCollision;
        public string targetName;

        #endregion

        #region Private Properties

        System.Action _customOnFxTarget;
        Dictionary<PlaygroundParticlesC, PlaygroundEventC> _playgroundEvents = new Dictionary<PlaygroundParticlesC, PlaygroundEventC>();
        #endregion

        #region Public Methods
        public void OnEnable()
        {
            // An empty name skips registration, yet OnDisable still unregisters with that name.
            if (!string.IsNullOrEmpty (targetName)) {
                Game.instance.fxManager.RegisterFxTarget (targetName, this);
            }
        }

        public void OnDisable()
        {
            Game.instance.fxManager.UnRegisterFxTarget (targetName, this);
            foreach (var playgroundEvent in _playgroundEvents.Values)
            {
                playgroundEvent.particleEvent -= OnFxTarget;
            }

            _customOnFxTarget = null;
            _playgroundEvents.Clear ();
        }

        public void SetTargetName(string name)
        {
            targetName = name;
            // Registers under the new name without removing any earlier one.
            Game.instance.fxManager.RegisterFxTarget (targetName, this);
        }

        public void RegisterEmitter (PlaygroundParticlesC p, System.Action customOnFxTarget = null)
        {
            // A pooled emitter handed over again is skipped, so its handler is not subscribed
            // twice, but the callback passed this time is not stored either.
            if (_playgroundEvents.ContainsKey (p))
                return;
            
            _playgroundEvents [p] = PlaygroundC.GetEvent (1, p);
            _playgroundEvents[p].particleEvent += OnFxTarget;

            // One callback is shared by all emitters; each new emitter's registration replaces it,
            // with null included.
            _customOnFxTarget = customOnFxTarget;
        }
        #endregion

        #region Private Methods

        void OnFxTarget(PlaygroundEventParticle particle)
        {
            onFxCollision.Play ();

            Utils.Fire (_customOnFxTarget);
        }

        #endregion
    }
}
