/*
 * Stands in for a module until it should be created: at the second render callback, at once when
 * autoLoad is set, or after autoLoadTimer seconds it passes moduleToLoad to onVisible and destroys
 * its own GameObject.
 */
using System;
using UnityEngine;

namespace Bellanor
{
    public class GameModuleProxy : MonoBehaviour
    {
        #region Public members
        public Module moduleToLoad;
        public Action<Module> onVisible;
        public bool autoLoad = false;
        public float autoLoadTimer = 0.0f;
        #endregion

        #region Private members
        /// <summary>
        /// Counts OnWillRenderObject calls; spawning waits for the second one so the first render
        /// callback is skipped.
        /// </summary>
        int _renderCount = 0;//skip first frame
        bool _created = false;
        float _spawnTimer = 0.0f;
        #endregion

        #region MonoBehaviour implementation

        void Update()
        {
            _spawnTimer += Time.deltaTime;
            // A zero or negative autoLoadTimer disables the timed path; with 3.0 the module spawns
            // in the first frame whose accumulated time exceeds 3 seconds.
            if (autoLoad || (autoLoadTimer > 0 && _spawnTimer > autoLoadTimer))
                SpawnModule();
        }

        void OnWillRenderObject()
        {
            _renderCount++;
            if (_renderCount > 1 && !_created)
            {
                SpawnModule();
            }
        }
        #endregion

        #region Private methods

        private void SpawnModule()
        {
            if (onVisible != null)
                onVisible(moduleToLoad);
            Game.instance.DestroyObject(gameObject);
            _created = true;
        }

        #endregion
    }
}
