/*
 * Drives the collect, reward and construction particle effects, keeping a registry of named
 * FxTarget components and a pool of Playground emitters. Collect effects take a pooled emitter,
 * carry the source position through screen space into the UI canvas camera's world, aim the
 * emitter's first manipulator at a registered target, and hand the emitter to that target so its
 * particle events can play a reaction. Module, building, AI level-up and buy effects clone new
 * objects instead and parent or position them directly. Start and stop pairs find their running
 * effect through a child renamed to a fixed name. A target must be registered, normally from its
 * OnEnable, before an effect looks it up.
 */
using System;
using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Bellanor
{
    public class FxManager : MonoBehaviour
    {
        private const string BUILDING_SPAWN = "BuildingFxSpawn";
        private const string BUILDING_LEVEL_UP = "BuildingFxLevelUp";
        private const string BUILDING_ALMOST_COMPLETE = "BuildingFxAlmostComplete";
        /// <summary>
        /// Child name looked up under a building; when present, building effects are parented there
        /// instead of to the building itself.
        /// </summary>
        private const string BUILDING_ROOT = "FxRoot";
        // Target names of the energy counter (player HUD) and of the CvC building's domination
        // points, registered by FxTarget components named so in their prefabs.
        private const string ENERGY_TARGET_NAME = "Energy";
        private const string DOMINATION_POINTS_TARGET_NAME = "DominationPoints";

        /// <summary>
        /// Emitters keyed by prefab name plus id; an entry is free for reuse whenever its
        /// GameObject is inactive in the hierarchy.
        /// </summary>
        private Dictionary<string, List<PlaygroundParticlesC>> _fxPool = new Dictionary<string, List<PlaygroundParticlesC>>();
        /// <summary>
        /// Target components keyed by their registered name; most effects look up a fixed name,
        /// resource and item effects use an item uid.
        /// </summary>
        private Dictionary<string, FxTarget> _fxTarget = new Dictionary<string, FxTarget>();

        public void RegisterFxTarget(string targetId, FxTarget fxTarget)
        {
            // Debug.Assert only runs in builds with Unity assertions enabled; elsewhere the
            // indexer assignment replaces the earlier target under that id.
            Debug.Assert(!_fxTarget.ContainsKey (targetId));
            _fxTarget [targetId] = fxTarget;
        }

        public void UnRegisterFxTarget(string targetId, FxTarget fxTarget)
        {
            // Removal goes by id alone; the fxTarget argument is not compared, so disabling any
            // component under a name drops whichever entry holds it.
            if (_fxTarget.ContainsKey(targetId)) {
                _fxTarget.Remove (targetId);
            }
        }

        private FxTarget GetFxTarget(string targetName)
        {
            // Returns null for unknown names; some callers check for this and others use the
            // result directly.
            if(_fxTarget.ContainsKey(targetName))
                return _fxTarget [targetName];
            return null;
        }

        public void ShutDownFx()
        {
            // Enumerating a Transform visits its direct children, so each object directly under
            // PlaygroundC.referenceTransform is switched off; pooled emitters that end up inactive
            // become free for AllocFxFromPool again.
            foreach (Transform playgroundRef in PlaygroundC.referenceTransform)
                playgroundRef.gameObject.SetActive (false);
        }
        private PlaygroundParticlesC AllocFxFromPool (string fxName, string fxId = "")
        {
            // Id and prefab name form the key, so "CollectItemFx" with "module" gives
            // "CollectItemFxmodule", a pool separate from "CollectItemFx" with an empty id even
            // though both clone the same prefab.
            string key = fxName + fxId;

            if (!_fxPool.ContainsKey (key))
                _fxPool[key] = new List<PlaygroundParticlesC> ();

            List<PlaygroundParticlesC> fxList = _fxPool [key];

            PlaygroundParticlesC baseFx = null;
            foreach (PlaygroundParticlesC fx in fxList)
            {
                // The first inactive emitter is reused; one under an inactive parent also counts
                // as free because activeInHierarchy is tested.
                if (fx.gameObject.activeInHierarchy == false)
                {
                    baseFx = fx;
                    break;
                }
            }

            // With no free emitter the pool grows by a fresh clone and never shrinks.
            if (baseFx == null)
            {
                baseFx = Game.instance.assets.CloneGameObject<PlaygroundParticlesC>(fxName);
                fxList.Add(baseFx);
            }

            // Reused emitters keep the particle count, manipulator transform and texture from
            // their last use until the caller sets them again.
            baseFx.gameObject.SetActive(true);
            return baseFx;
        }

        public void StoreItem(string name, RectTransform sourceTransform, Sprite sprite)
        {
            var fx = AllocFxFromPool ("CollectItemFx", string.Empty);

            var fxTarget = GetFxTarget (FxTarget.CHEST_TARGET_NAME);

            fxTarget.RegisterEmitter (fx, null);

            var manipulatorObject = fx.manipulators [0];
            // The first manipulator's transform becomes the chest target, so particles are drawn
            // toward it.
            manipulatorObject.transform.transform = fxTarget.transform;
            fx.transform.position = sourceTransform.transform.position;
            // After the source position is copied the effect is shifted by 0.5 on x and -1 on y.
            fx.transform.position += new Vector3 (0.5f, -1.0f, 0f);

            Game.instance.assets.SetTextureFromSprite(sprite,fx.particleSystem.renderer.material);
        }

        public void StoreItem(RectTransform sourceTransform, Sprite sprite)
        {
            StoreItem(string.Empty, sourceTransform, sprite);
        }

        /// <summary>
        /// A contributed item flies from its list row to the CvC building's domination points, as
        /// StoreItem does to the chest.
        /// </summary>
        public void DominationPoints(RectTransform sourceTransform, Sprite sprite)
        {
            var fxTarget = GetFxTarget (DOMINATION_POINTS_TARGET_NAME);

            var fx = AllocFxFromPool ("CollectItemFx", string.Empty);
            fxTarget.RegisterEmitter (fx, null);

            // Unlike StoreItem, the row's world position is used as is, with no offset and no
            // camera conversion.
            fx.manipulators[0].transform.transform = fxTarget.transform;
            fx.transform.position = sourceTransform.transform.position;

            Game.instance.assets.SetTextureFromSprite(sprite, fx.particleSystem.renderer.material);
        }

        /// <summary>
        /// Sends XP particles from one UI transform to another; no target registers the emitter, so
        /// nothing reacts on arrival.
        /// </summary>
        public void GiveXp(string name, RectTransform sourceTransform, RectTransform targetTransform)
        {
            var fx =  AllocFxFromPool ("CollectXpWorkerFx", string.Empty);
            fx.manipulators[0].transform.transform = targetTransform.transform;
            fx.transform.position = sourceTransform.transform.position;
        }

        public void GemsFxToGemsTarget(int numGems, Vector3 pos, Camera camera)
        {
            // The source is projected to screen with the caller's camera, then back into world
            // space with the popup stack canvas camera, so the burst starts where the object
            // appears on screen but in the UI's space.
            Vector3 screenPos = camera.WorldToScreenPoint(pos);
            Canvas canvas = WindowManager.instance.stacksManager.popupStack.baseCanvas;
            Camera myCamera = canvas.worldCamera;
            Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos);

            var fx = AllocFxFromPool ("CollectGemsFx", "Gems");
            ManipulatorObjectC manipulatorObject = fx.manipulators[0];

            // One particle per gem.
            fx.particleCount = numGems;

            var fxTarget = GetFxTarget (FxTarget.GEMS_TARGET_NAME);
            fxTarget.RegisterEmitter (fx);

            fx.manipulators[0].transform.transform = fxTarget.transform;

            // x and y come from the converted point; z is set one unit below the target's z rather
            // than taken from the conversion.
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, fxTarget.transform.position.z - 1.0f);

            fx.gameObject.SetActive(true); 
        }

        /// <summary>
        /// Same screen-space conversion as the gem burst, to the energy counter through the base
        /// canvas camera; one particle per energy point.
        /// </summary>
        public void EnergyFxToTarget(int numEnergy, Vector3 pos, Camera camera)
        {
            var fxTarget = GetFxTarget (ENERGY_TARGET_NAME);

            Vector3 screenPos = camera.WorldToScreenPoint(pos);
            Camera myCamera = WindowManager.instance.baseCanvas.worldCamera;
            Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos);

            var fx = AllocFxFromPool ("CollectEnergyFx", "Energy");
            // As in the gem burst, z is placed one unit below the target's z.
            fx.particleCount = numEnergy;

            fxTarget.RegisterEmitter (fx);

            fx.manipulators[0].transform.transform = fxTarget.transform;
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, fxTarget.transform.position.z - 1.0f);

            fx.gameObject.SetActive(true);
        }

        /// <summary>
        /// Works like the gem burst through the base canvas camera, but textures the particles with
        /// the item sprite and keeps z equal to the chest target's z.
        /// </summary>
        public void ItemsFxToStorageTarget(int numItems, Sprite sprite, Vector3 pos, Camera camera)
        {
            Vector3 screenPos = camera.WorldToScreenPoint(pos);
            Canvas canvas = WindowManager.instance.baseCanvas;
            Camera myCamera = canvas.worldCamera;
            Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos);

            var fx = AllocFxFromPool ("CollectItemFx", string.Empty);
            fx.particleCount = numItems;

            var fxTarget = GetFxTarget (FxTarget.CHEST_TARGET_NAME);
            fxTarget.RegisterEmitter (fx);

            fx.manipulators[0].transform.transform = fxTarget.transform;
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, fxTarget.transform.position.z);

            Game.instance.assets.SetTextureFromSprite (sprite, fx.particleSystem.renderer.material);

            fx.gameObject.SetActive(true);   
        }

        public void RouletteFxToRouletteUI(int numFx, Sprite sprite, Vector3 pos, Camera worldCamera, Canvas baseCanvas, Action onFxTarget)
        {
            Vector3 screenPos = worldCamera.WorldToScreenPoint(pos);
            Camera myCamera = baseCanvas.worldCamera;
            Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos);

            var fx = AllocFxFromPool ("CollectRouletteFx", string.Empty);
            fx.particleCount = numFx;

            var fxTarget = GetFxTarget (FxTarget.ROULETTE_SPIN_TARGET_NAME);
            // onFxTarget is handed to the spin target, which calls it when a particle event fires
            // there.
            fxTarget.RegisterEmitter (fx, onFxTarget);

            fx.manipulators[0].transform.transform = fxTarget.transform;
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, fxTarget.transform.position.z);

            Game.instance.assets.SetTextureFromSprite (sprite, fx.particleSystem.renderer.material);

            fx.gameObject.SetActive(true);   
        }

        public void SellItem (VisitorAI ai)
        {
            if (IsoCamera.currentIsoCam == null || ai == null)
                return;

            // The coin burst starts 5 units above the visitor's position, projected through the
            // current iso camera.
            CoinsFxToCoinsTarget(ai.transform.position + new Vector3(0.0f,5.0f,0.0f), IsoCamera.currentIsoCam.camera);
        }

        public void CoinsFxToCoinsTarget(Vector3 pos, Camera camera)
        {
            Vector3 screenPos = camera.WorldToScreenPoint(pos);
            Canvas canvas = WindowManager.instance.baseCanvas;
            Camera myCamera = canvas.worldCamera;
            Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos);

            // The particle count is not set, so it stays as the prefab has it; this pool key is
            // only allocated here.
            var fx = AllocFxFromPool ("SellItemCoinsFx", string.Empty);

            var fxTarget = GetFxTarget (FxTarget.COINS_TARGET_NAME);
            fxTarget.RegisterEmitter (fx);

            fx.manipulators[0].transform.transform = fxTarget.transform;

            // The coin target is looked up a second time here only to read its z.
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, GetFxTarget(FxTarget.COINS_TARGET_NAME).transform.position.z);

        }

        /// <summary>
        /// Runs opposite to SellItem: the coins UI target is projected to screen through the base
        /// canvas camera, then into iso world space, and coins fly to the visitor's AiCoinsTarget.
        /// </summary>
        public void BuyItem(VisitorAI ai)
        {
            if (IsoCamera.currentIsoCam == null || ai == null)
                return;
            
            Canvas canvas = WindowManager.instance.baseCanvas;
            Camera screenCamera = canvas.worldCamera;
            Vector3 screenPos = screenCamera.WorldToScreenPoint(GetFxTarget(FxTarget.COINS_TARGET_NAME).transform.position);
            Vector3 worldPos = IsoCamera.currentIsoCam.camera.ScreenToWorldPoint(screenPos);

            // Cloned directly rather than taken from the pool, so each purchase creates a new
            // object.
            var fx = Game.instance.assets.CloneGameObject<PlaygroundParticlesC> ("BuyItemCoinsFx");
            fx.manipulators[0].transform.transform = ai.AiCoinsTarget.transform;

            fx.transform.position = new Vector3(worldPos.x, worldPos.y, ai.AiCoinsTarget.transform.position.z - 2.0f);

            // ParentSorting links the effect's ordering to the visitor with an offset of 1.
            var sorting = fx.gameObject.AddComponent<ParentSorting>();
            sorting.sortingParent = ai.gameObject;
            sorting.SortingOffset = 1;
        }

        public void StoreResource(Resource resource, Transform root, long numStore)
        {
            if(IsoCamera.currentIsoCam==null)
                return;
            
            Vector3 screenPos = IsoCamera.currentIsoCam.camera.WorldToScreenPoint(root.position);
            Canvas canvas = WindowManager.instance.baseCanvas;
            Camera screenCamera = canvas.worldCamera;
            Vector3 worldPos = screenCamera.ScreenToWorldPoint(screenPos);

            // The resource uid serves both as the pool id and as the target name, giving each
            // resource its own emitters and its own counter target.
            var fx = AllocFxFromPool ("CollectResourceFx", resource.Uid);
            ManipulatorObjectC manipulatorObject = fx.manipulators[0];

            // The long count is cast unchecked to int, so values past int.MaxValue wrap to their
            // low 32 bits.
            fx.particleCount = (int)numStore;

            var fxTarget = GetFxTarget (resource.Uid);
            // Without a registered target the manipulator keeps whatever transform the emitter
            // already had, and no target event is subscribed.
            if (fxTarget != null) {
                manipulatorObject.transform.transform = fxTarget.transform;
                fxTarget.RegisterEmitter (fx);
            }

            Game.instance.assets.SetTextureFromSprite(resource.Uid,fx.particleSystem.renderer.material);

            // z is taken from the manipulator's transform, which is the target when one was found.
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, manipulatorObject.transform.transform.position.z);
        }

        public void StoreSI(InventoryItem SI, Sprite sprite, Transform root, long numStore)
        {
            // Nothing runs unless a GameObject named with the item's uid exists in the scene and a
            // sprite was given.
            GameObject emitTransform = GameObject.Find (SI.Uid);

            if(emitTransform != null && sprite != null)
            {
                // The root is projected through the fullscreen stack camera instead of the iso
                // camera, then converted with the base canvas camera like StoreResource.
                Vector3 screenPos = WindowManager.instance.stacksManager.fullscreenStack.baseCamera.WorldToScreenPoint(root.position);
                Canvas canvas = WindowManager.instance.baseCanvas;
                Camera camera = canvas.worldCamera;
                Vector3 worldPos = camera.ScreenToWorldPoint(screenPos);

                var fx = AllocFxFromPool ("CollectResourceFx", SI.Uid);
                ManipulatorObjectC manipulatorObject = fx.manipulators[0];

                fx.particleCount = (int)numStore;

                var fxTarget = GetFxTarget (SI.Uid);

                if (fxTarget != null) {
                    manipulatorObject.transform.transform = fxTarget.transform;
                    fxTarget.RegisterEmitter (fx);
                }

                Game.instance.assets.SetTextureFromSprite(sprite,fx.particleSystem.renderer.material);

                fx.transform.position = new Vector3(worldPos.x, worldPos.y, manipulatorObject.transform.transform.position.z);
                }

            }

		/// <summary>
		/// Clears any upgrade effect first, then spawns a prefab chosen by size and pans the iso
		/// camera to it; size 2 selects "ModuleLevelUp02".
		/// </summary>
		public void ModuleLevelUp(GameModule gameModule, int size){

			ModuleStopUpgrade (gameModule.transform);
		
			var fx = Game.instance.assets.CloneGameObject<ParticleSystemRenderer> ("ModuleLevelUp0" + size);

			fx.transform.SetParent(gameModule.gameObject.transform,false);
            fx.transform.localPosition = GetModuleCenter(gameModule);

            // Keeps the current zoom and moves the camera toward the effect's world x and y.
            IsoCamera.currentIsoCam.SetWantedZoomAndPosition(IsoCamera.currentIsoCam.zoom, fx.transform.position.x, fx.transform.position.y, 5.0f);
		}

		public void StoreModule(SpriteRenderer moduleSprite)
		{
			if(IsoCamera.currentIsoCam==null)
				return;

			Vector3 screenPos = IsoCamera.currentIsoCam.camera.WorldToScreenPoint(moduleSprite.transform.position);
			Canvas canvas = WindowManager.instance.baseCanvas;
			Camera camera = canvas.worldCamera;
			Vector3 worldPos = camera.ScreenToWorldPoint(screenPos);

			var fx = AllocFxFromPool ("CollectItemFx", "module");
			ManipulatorObjectC manipulatorObject = fx.manipulators[0];

			// If the upgrade shop target is absent the manipulator and z come from the emitter's
			// previous state.
			var fxTarget = GetFxTarget (FxTarget.STORE_MODULE_TARGET_NAME);

			if (fxTarget != null) {

				manipulatorObject.transform.transform = fxTarget.transform;
				fxTarget.RegisterEmitter (fx);
			}

			Game.instance.assets.SetTextureFromSprite(moduleSprite.sprite,fx.particleSystem.renderer.material);

			fx.transform.position = new Vector3(worldPos.x, worldPos.y, manipulatorObject.transform.transform.position.z);
		}

        /// <summary>
        /// Checks run in order, so a module with energy bonus or storage gets the rack effect even
        /// if it also has resource storage; the caller appends a size, so resource storage with
        /// size 3 gives "UpgradingModuleFx_Bin03".
        /// </summary>
        string GetUpgradingFxName(Module module)
        {
            if (module.Data.energyBonus > 0 || module.Data.storage > 0)
                return "UpgradingModuleFx_Rack0";
            
            if(module.Data.resStorage > 0)
                return "UpgradingModuleFx_Bin0";
            return "UpgradingModuleFx_Module0";
        }

        Vector3 GetModuleCenter(GameModule gameModule)
        {
            // Half the module's footprint along the floor axes: sizeX 2 and sizeY 1 give
            // xUnitVector plus half of yUnitVector, a position local to the module.
            Vector3 center = ((float)gameModule.sizeX * Floor.xUnitVector + (float)gameModule.sizeY * Floor.yUnitVector) * 0.5f;

            // A flipped module is mirrored on x, so its center is mirrored too.
            if (gameModule.flipped)
                center.x *= -1.0f;
                
            return center;

        }

		public void ModuleStartUpgrade(GameModule gameModule)
		{
			// A child named "Upgrading" marks a running upgrade effect, so repeated calls add only
			// one.
			var upgradingTransform = gameModule.transform.FindChild ("Upgrading");

			//there's already an upgrading fx going on
			if (upgradingTransform != null)
				return;
			
            int size = gameModule.GetFxSize();

            var fx = Game.instance.assets.CloneGameObject<ParticleSystemRenderer> (GetUpgradingFxName(gameModule.module) + size);

            fx.transform.SetParent(gameModule.transform,false);
            fx.transform.localPosition = GetModuleCenter(gameModule);
            // The rename is what lets this guard and ModuleStopUpgrade find the effect again.
            fx.gameObject.name = "Upgrading";

            gameModule.StartUpgradeAnim();
		
		}

		public void ModuleStopUpgrade(Transform moduleTransform){

			var myTransform = moduleTransform.FindChild("Upgrading");

			if(myTransform!=null)
                Game.instance.DestroyObject(myTransform.gameObject);

            // The upgrade animation is stopped even when no effect child exists; the transform
            // must carry a GameModule.
            moduleTransform.GetComponent<GameModule>().StopUpgradeAnim();
		
		}

        /// <summary>
        /// Clones a fresh level-up effect at the AI's position, ordered one step relative to the AI
        /// through ParentSorting.
        /// </summary>
        public void LevelUpAi(BaseAI ai)
        {
            var levelUpFx = Game.instance.assets.CloneGameObject<ParticleSystem> ("Level_Up_fx");
            levelUpFx.transform.position = ai.transform.position;

            var sorting = levelUpFx.gameObject.AddComponent<ParentSorting>();
            sorting.sortingParent = ai.gameObject;
            sorting.SortingOffset = 1;
        }

        public void AiGainXpFromBaseUiCam(Transform source, BaseAI baseAI, long previousXp, long gainXp)
        {
            AiGainXpInternal(WindowManager.instance.baseCanvas, source, baseAI, previousXp, gainXp);
        }

        public void AiGainXpFromFullScreen(Transform source, BaseAI baseAI, long previousXp, long gainXp)
        {
            AiGainXpInternal(WindowManager.instance.stacksManager.fullscreenStack.baseCanvas, source, baseAI, previousXp, gainXp);
        }
            
		private void AiGainXpInternal(Canvas canvas, Transform source, BaseAI baseAI, long previousXp, long gainXp)
        {
            if (IsoCamera.currentIsoCam == null)
                return;
            
            Camera camera = canvas.worldCamera;
            Vector3 screenPos = camera.WorldToScreenPoint (source.position);
            // Projects from the given canvas camera into iso world space, the reverse of the
            // collect effects, so XP flies from a UI point to the worker.
            Vector3 worldPos = IsoCamera.currentIsoCam.camera.ScreenToWorldPoint(screenPos);

            var fx =  AllocFxFromPool ("CollectXpWorkerFx", string.Empty);
            fx.manipulators[0].transform.transform = baseAI.xpTarget.transform;
            // z sits 2 units below the AI's xp target.
            fx.transform.position = new Vector3(worldPos.x, worldPos.y, baseAI.xpTarget.transform.position.z - 2.0f);

            // An IsoSorting with forced order 1000 is added to the pooled emitter on each call.
            var sorting = fx.gameObject.AddComponent<IsoSorting>();
            sorting.ForceSortingOrder = 1000;
        }

        /// <summary>
        /// Falls back to the building's own transform when it has no "FxRoot" child.
        /// </summary>
        Transform GetBuildingFxRoot(GameObject gameBuilding)
        {
            var fxRoot = gameBuilding.transform.Find(BUILDING_ROOT);

            if (fxRoot != null)
                return fxRoot;
            
            return gameBuilding.transform;
        }

        public void BuildingSpawn (GameObject gameBuilding)
        {
            Transform root = GetBuildingFxRoot(gameBuilding);

            var fxSpawn =  Game.instance.assets.CloneGameObject<ParticleSystemRenderer> (BUILDING_SPAWN);
            // SetParent keeps world position by default, which would alter the local position;
            // reading it first and restoring it keeps the prefab's offset relative to the root.
            Vector3 localPosition = fxSpawn.gameObject.transform.localPosition;
            fxSpawn.transform.SetParent(root);
            fxSpawn.transform.localPosition = localPosition;
        }

        public void BuildingPlayLevelUp(GameObject gameBuilding)
        {
            Transform root = GetBuildingFxRoot(gameBuilding);

            var fxLevelUp =  Game.instance.assets.CloneGameObject<ParticleSystemRenderer> (BUILDING_LEVEL_UP);
            Vector3 localPosition = fxLevelUp.gameObject.transform.localPosition;
            fxLevelUp.transform.SetParent(root);
            fxLevelUp.transform.localPosition = localPosition;
        }

        public void BuildingStartBuildingBoost(GameObject gameBuilding)
        {
            Transform root = GetBuildingFxRoot(gameBuilding);

            // This literal equals BUILDING_ALMOST_COMPLETE, so an existing boost effect stops a
            // second one being added.
            var boostTransform = root.Find ("BuildingFxAlmostComplete");

            if (boostTransform != null)
                return;

            var fxAlmostComplete =  Game.instance.assets.CloneGameObject<ParticleSystemRenderer> (BUILDING_ALMOST_COMPLETE);
            Vector3 localPosition = fxAlmostComplete.gameObject.transform.localPosition;
            fxAlmostComplete.transform.SetParent(root);
            fxAlmostComplete.transform.localPosition = localPosition;
            // Renamed so the guard above and BuildingStopBuildingBoost can find it by name.
            fxAlmostComplete.gameObject.name = BUILDING_ALMOST_COMPLETE;

            gameBuilding.GetComponent<GameCityObject>().StartBoostAnim();
        }

        public void BuildingStopBuildingBoost(GameObject gameBuilding)
        {
            Transform root = GetBuildingFxRoot(gameBuilding);

            var boostTransform = root.Find (BUILDING_ALMOST_COMPLETE);

            if(boostTransform!=null)
                Game.instance.DestroyObject(boostTransform.gameObject);

            // The boost animation stops even if no effect was found; the building must carry a
            // GameCityObject.
            gameBuilding.GetComponent<GameCityObject>().StopBoostAnim();
        }

    }

}
