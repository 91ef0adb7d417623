/*
 * Draws one shop card whose data is either a module definition (ModuleData), a placed Module, or
 * an upgrade-shop level (ShopLevelData), and sets its layout, price, icons and clickability from
 * which of these it holds. OnUpdateUI first puts every widget back to a default and then branches
 * on the data type; both module forms go through UpdateModule, which starts the artwork loading
 * asynchronously and fills the speciality row. The sold-out glow needs two things: the artwork has
 * loaded and UpdateModule has finished. The flags _moduleHasLoaded and _updateGlow let whichever
 * of OnModuleLoaded or the end of UpdateModule happens second call UpdateGlow. Shutdown removes
 * the listeners, destroys the cloned artwork and restores some widget defaults.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

namespace Bellanor
{
    /// <summary>
    /// A click only sets selected to true through OnSelection; cards that are sold out,
    /// level-locked or unavailable have their button disabled in UpdateModule.
    /// </summary>
    public class ModuleCardControl : CardControl
    {
		public RectTransform moduleImagePrefabRoot;
		public RectTransform wallRoot;
		public SpriteRenderer wallImage;
		public SpriteRendererLoader decoImage;
		public Image moduleImage;
		public ImageLoader moduleImageLoader;
		public TextMeshProUGUI moduleName;
		public TextMeshProUGUI unknownText;
        public TextMeshProUGUI notificationText;
		public TextMeshProUGUI levelProgressText;
		public Slider levelProgress;

		public RectTransform moduleInfoContent;
		public Image moduleSpecImage;
		public UIGlow moduleSpecGlow;
		public TextMeshProUGUI moduleSpecName;
		public TextMeshProUGUI moduleSpecNumeric;
		public TextMeshProUGUI moduleShopLevelText;
        public TextMeshProUGUI shopText;
		public Image moduleSpecNumericHeart;
		public Image middlePanel;

		public RectTransform moduleUnavailableContent;
		public TextMeshProUGUI unavailableInfo;

		public TextMeshProUGUI goldText;
		public TextMeshProUGUI soldOutText;
		public Image goldImage;
		public Image gemImage;
		public Material normalMat;
		public Material redMat;
        public Material uiBlueMat;
        public Material uiNormalMat;
        public Material boostedMat;
		public Image backgroundImage;
		public Color disabledColor;
        public Sprite normalCard;
        public Sprite blueCard;

        /// <summary>
        /// Loaded once in Initialize from the StoreWall asset; only its sprite is used, copied onto
        /// wallImage for wall-type modules.
        /// </summary>
        private SpriteRenderer _wallSprite;
        /// <summary>
        /// Loader found inside the cloned card prefab; kept so Shutdown can unsubscribe from it and
        /// UpdateGlow can attach a glow to its object.
        /// </summary>
        private SpriteRendererLoader _moduleSpriteLoader;
		/// <summary>
		/// True when the user already owns the family's maximum count; UpdateGlow reads it to
		/// choose between glowing and clearing the glow.
		/// </summary>
		private bool _useSoldOutGlow;
		/// <summary>
		/// Added lazily the first time a sold-out wall card glows, then only enabled or disabled so
		/// the component is not added twice.
		/// </summary>
		private UIGlow _wallGlow;
		private UIGlow _decoGlow;
		/// <summary>
		/// Clone of the "&lt;asset&gt;Card" prefab for the module, or null when no such prefab
		/// exists and the flat image loader is used instead.
		/// </summary>
		private GameObject _cardPrefab;
		/// <summary>
		/// Set by OnModuleLoaded and cleared at the start of UpdateModule, so glow waits for the
		/// artwork of the current module.
		/// </summary>
		private bool _moduleHasLoaded;
		/// <summary>
		/// Stays false while UpdateModule runs so an early load callback cannot apply glow before
		/// _useSoldOutGlow is decided.
		/// </summary>
		private bool _updateGlow;

		/// <summary>
		/// Non-null only when the card holds a placed Module; UpdateModule uses it to tell placed
		/// or in-limbo modules from items for sale.
		/// </summary>
		private Module module
        {
            get
            {
                if (data is Module)
                {
                    return data as Module;
                }
                return null;
            }
        }

        /// <summary>
        /// Resolves both ModuleData and a Module to their ModuleData; null only for shop-level data
        /// or an unknown type.
        /// </summary>
        private ModuleData moduleData
        {
            get
            {
				if (data is ModuleData)
				{
					return data as ModuleData;
				}
				if (data is Module)
				{
					return (data as Module).Data;
				}
				return null;
            }
        }

        private ShopLevelData shopLevelData
        {
            get
            {
                if (data is ShopLevelData)
                {
                    return data as ShopLevelData;
                }
                return null;
            }
        }

        /// <summary>
        /// Hooks up the click handler, which Shutdown removes, and fetches the wall sprite source
        /// once per card.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            selectionButton.onClick.AddListener(OnSelection);
            _wallSprite = Game.instance.assets.LoadGameObject("StoreWall").GetComponent<SpriteRenderer>();
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            selectionButton.onClick.RemoveListener(OnSelection);
            // Destroys the cloned prefab and points the flat loader back at "invisible", so no old
            // artwork is left on the card.
            Utils.DestroyChildren(moduleImagePrefabRoot, true);
            moduleImageLoader.Unload();
            moduleImageLoader.LoadAsync("invisible");
            moduleSpecImage.sprite = null;
			unknownText.color = disabledColor;
            goldImage.gameObject.SetActive(true);
            goldText.fontSharedMaterial = normalMat;
			// Null when this card never cloned a prefab. Removing a handler that was never added
			// leaves the event unchanged, so the next two lines need no guard.
			if (_moduleSpriteLoader != null)
			{
				_moduleSpriteLoader.onSetSprite -= OnModuleLoaded;
			}
			moduleImageLoader.onSetTargetSprite -= OnModuleLoaded;
			decoImage.onSetSprite -= OnModuleLoaded;
        }

        /// <summary>
        /// Every widget is reset before branching, so a card that moves to a different data type or
        /// state does not keep icons, text or materials from earlier.
        /// </summary>
        protected override void OnUpdateUI()
        {
            selectionButton.enabled = true;
            Utils.DestroyChildren(moduleImagePrefabRoot, true);
            moduleImageLoader.LoadAsync("invisible");
            backgroundImage.color = Color.white;
            unknownText.color = Color.white;
            unknownText.gameObject.SetActive(false);
            levelProgress.gameObject.SetActive(false);
            goldImage.gameObject.SetActive(true);
			goldText.gameObject.SetActive(true);
			soldOutText.gameObject.SetActive(false);
			gemImage.gameObject.SetActive(false);
            middlePanel.gameObject.SetActive(true);
            middlePanel.material = uiNormalMat;
            moduleShopLevelText.text = string.Empty;
            shopText.text = string.Empty;
            notificationText.text = string.Empty;
            // This branch covers both ModuleData and Module data, because moduleData resolves a
            // Module to its Data.
            if (moduleData != null)
            {
                backgroundImage.sprite = normalCard;
                UpdateModule(moduleData);
                gameObject.name = moduleData.uid + "Card";
                // When the recent-unlock manager reports the module as unseen, the localized "new"
                // text with "!" appended is shown as the notification.
                if (Game.instance.recentUnlockManager.modules.HasUnseen(moduleData)) notificationText.text = string.Format("{0}!", Utils.FormatTitle( Game.instance.text.GetText("new", true)));
                else notificationText.text = string.Empty;
            }
            else if (shopLevelData != null)
            {
                backgroundImage.sprite = blueCard;
                selectionButton.enabled = true;
                backgroundImage.material = null;
                moduleInfoContent.gameObject.SetActive(true);
                moduleUnavailableContent.gameObject.SetActive(false);
                moduleImageLoader.gameObject.SetActive(true);
                moduleSpecGlow.enabled = false;
                levelProgress.gameObject.SetActive(false);
                moduleSpecImage.gameObject.SetActive(true);
                moduleSpecName.gameObject.SetActive(true);
                moduleSpecNumeric.gameObject.SetActive(true);
                moduleSpecNumericHeart.gameObject.SetActive(false);
                wallRoot.gameObject.SetActive(false);
                middlePanel.material = uiBlueMat;

                // The boost is a fraction of the price. Cost 1000 with boost 0.25 gives floor(1000
                // × 0.75) = 750; cost 999 with boost 0.1 gives 899.1, floored to 899.
                float upgradeBoost = System.Convert.ToSingle(Game.instance.user.Modifier.value["boost.upgrade"]);

                long discountedGoldCost = System.Convert.ToInt64(Mathf.Floor(shopLevelData.cost * (1 - upgradeBoost)));
                // "free" depends on the base cost only. A boost of 1 on cost 500 gives a
                // discounted cost of 0, and the card shows "0", not the free text.
                goldText.text = shopLevelData.cost == 0 ? Game.instance.text.GetText("free", true) : Utils.FormatNumber(discountedGoldCost, ',');
                // Red (cannot afford) is checked before boosted, so a discounted price the user
                // cannot pay still shows red.
                goldText.fontSharedMaterial = discountedGoldCost > Game.instance.user.Gold ? redMat : (upgradeBoost > 0f) ? boostedMat : normalMat;
                gameObject.name = "UpgradeShopCard";
                levelProgressText.text = string.Empty;

                moduleImageLoader.LoadAsync("upgrade_shop");
                moduleName.text = Game.instance.text.GetText("module_card_upgrade_shop", true);
                moduleImage.material = null;
                moduleSpecImage.sprite = Game.instance.assets.GetTexture("level_module_empty");
                moduleSpecName.text = string.Empty;
                shopText.text = Game.instance.text.GetText("module_card_increase_max_furniture", true);
                moduleSpecNumeric.text = string.Empty;
                moduleShopLevelText.text = shopLevelData.maximumFurniture.ToString();
            }
            else if (module != null)
            {
                backgroundImage.sprite = normalCard;
                UpdateModule(module.Data);
                gameObject.name = module.Data.name + "Card";
            }
        }

		/// <summary>
		/// Subscribed to whichever loader supplies the artwork (prefab loader, flat loader or deco
		/// loader). If UpdateModule has already finished, the glow is applied at once.
		/// </summary>
		private void OnModuleLoaded(Sprite obj)
		{
			_moduleHasLoaded = true;
			if (_updateGlow)
			{
				UpdateGlow();
			}
		}

        /// <summary>
        /// Fills the card for one module definition. Any later step may disable the button or
        /// switch to the unavailable panel, so the order of steps matters.
        /// </summary>
        private void UpdateModule(ModuleData mData)
        {
			selectionButton.enabled = true;
			backgroundImage.material = null;
			moduleInfoContent.gameObject.SetActive(true);
			moduleUnavailableContent.gameObject.SetActive(false);
			_moduleHasLoaded = false;
			_updateGlow = false;
			moduleImage.material = null;
			moduleSpecGlow.enabled = false;            
            moduleName.text = Utils.FormatTitle(mData.name);
			// The prefab name is the family/level asset name with "Card" appended. A null result
			// selects the flat image path below.
			_cardPrefab = Game.instance.assets.CloneGameObject(Module.GetAssetName(mData.family, mData.level) + "Card");
			if (_cardPrefab != null)
			{
				_cardPrefab.transform.SetParent(moduleImagePrefabRoot, false);
				// The true argument includes inactive children. The handler is subscribed before
				// LoadAsync, so even a load that finishes immediately reaches OnModuleLoaded.
				_moduleSpriteLoader = _cardPrefab.GetComponentInChildren<SpriteRendererLoader>(true);
				_moduleSpriteLoader.onSetSprite += OnModuleLoaded;
				_moduleSpriteLoader.LoadAsync();
				moduleImage.gameObject.SetActive(false);
			}
			else
			{
				moduleImage.gameObject.SetActive(true);
				moduleImageLoader.gameObject.SetActive(true);
				moduleImageLoader.onSetTargetSprite += OnModuleLoaded;
				moduleImageLoader.LoadAsync(Module.GetAssetName(mData.family, mData.level));
			}

			ModuleSpecialityData spec = Game.instance.data.FindModuleSpeciality(mData);
            moduleSpecImage.gameObject.SetActive(true);
            moduleSpecName.gameObject.SetActive(true);
            moduleSpecNumeric.gameObject.SetActive(true);
            moduleSpecNumericHeart.gameObject.SetActive(false);
            goldImage.gameObject.SetActive(false);
            gemImage.gameObject.SetActive(false);
            wallRoot.gameObject.SetActive(mData.type == "wall");

            // Marked sold out when the user's count of modules in this family equals
            // mData.maximum. With maximum 2, owning 2 gives sold out and owning 1 shows a price. A
            // module in limbo is never treated as sold out here.
            if ((module == null || (module != null && !module.inLimbo))
                && Game.instance.user.Modules.Count(x => x.Family == mData.family) == mData.maximum)
            {
                selectionButton.enabled = false;
                soldOutText.gameObject.SetActive(true);
                soldOutText.text = Game.instance.text.GetText("module_card_sold_out", true);
				_useSoldOutGlow = true;
                goldImage.gameObject.SetActive(false);
                goldText.gameObject.SetActive(false);
            }
			else
			{
				_useSoldOutGlow = false;
				// A module in limbo shows no gold icon.
				if (module != null && module.inLimbo)
					goldImage.gameObject.SetActive(false);

				// Gold-priced items only set the text here. The material and icon for the other
				// path use mData.cost, and so does the red check.
				if (mData.costGold > 0)
				{
					// Only unplaced items (module null) show a price; placed or in-limbo modules
					// get empty text.
					goldText.text = module == null ? mData.costGold == 0 ? Game.instance.text.GetText("free", true) : Utils.FormatNumber(mData.costGold, ',') : string.Empty;

				}
				else
				{
					goldText.text = module == null ? mData.cost == 0 ? Game.instance.text.GetText("free", true) : Utils.FormatNumber(mData.cost, ',') : string.Empty;
					goldText.fontSharedMaterial = mData.cost > Game.instance.user.Gold ? redMat : normalMat;
					goldImage.gameObject.SetActive(true);
				}
			}
			
            // The speciality picks the icon, label and number in the spec row. Several cases also
            // override the price shown above or disable the card.
            switch (spec.speciality)
            {
                case ModuleSpecialityData.Speciality.EnergyCapacity:
                    moduleSpecImage.sprite = Game.instance.assets.GetTexture("icon_energy");
                    moduleSpecName.text = Game.instance.text.GetText("module_card_energy_capacity", true);
                    moduleSpecNumeric.text = mData.energyCapacity.ToString();
                    break;
                case ModuleSpecialityData.Speciality.Fusion:
                    moduleSpecImage.sprite = Game.instance.assets.GetTexture("icon_fusion");
                    moduleSpecName.text = Game.instance.text.GetText("module_card_fusion", true);
                    moduleSpecNumeric.text = mData.fusionMax.ToString();
                    break;
                case ModuleSpecialityData.Speciality.Appeal:
                    // Appeal modules show energy capacity when they have any; otherwise the whole
                    // info row is hidden.
                    if (mData.energyCapacity > 0)
                    {
                        moduleSpecImage.sprite = Game.instance.assets.GetTexture("icon_energy");
                        moduleSpecName.text = Game.instance.text.GetText("module_card_energy_capacity", true);
                        moduleSpecNumeric.text = mData.energyCapacity.ToString();
                    }
                    else
                    {
                        moduleInfoContent.gameObject.SetActive(false);
                    }
                    goldImage.gameObject.SetActive(false);
                    gemImage.gameObject.SetActive(false);
                    // Recomputes the price: gold when costGold is positive, otherwise the gem cost
                    // from Module.GetPurchaseGemCost. The currency icon copies
                    // selectionButton.enabled, so a sold-out card shows no icon.
                    if (module == null || (module != null && !module.inLimbo))
                    {
                        long gemCost = Module.GetPurchaseGemCost(mData);
                        long goldCost = mData.costGold;

                        if (goldCost > 0)
                        {
                            goldImage.gameObject.SetActive(selectionButton.enabled);
                            goldText.text = module == null ? Utils.FormatNumber(goldCost, ',') : string.Empty;
                            goldText.fontSharedMaterial = goldCost > Game.instance.user.Gold ? redMat : normalMat;
                        }
                        else
                        {
                            gemImage.gameObject.SetActive(selectionButton.enabled);
                            goldText.text = module == null ? gemCost == 0 ? Game.instance.text.GetText("free", true) : Utils.FormatNumber(gemCost, ',') : string.Empty;
                            goldText.fontSharedMaterial = gemCost > Game.instance.user.Gems ? redMat : normalMat;
                        }

                        // The level lock runs after the currency icon is set, so a level-locked
                        // card still shows its icon but cannot be clicked.
                        if (Game.instance.user.Level < mData.levelRequirement)
                        {
                            selectionButton.enabled = false;
                            moduleSpecImage.sprite = Game.instance.assets.GetTexture("icon_lock");
                            moduleSpecNumeric.text = string.Empty;
                        }
                    }
                    break;
                case ModuleSpecialityData.Speciality.EnergyBonus:
                    moduleSpecImage.sprite = Game.instance.assets.GetTexture("itemtype_" + mData.energyItemtype);
                    moduleSpecName.text = Game.instance.text.GetText("module_card_energy_bonus", true);
                    // Shows the bonus with a plus sign, such as "+5", next to the heart icon.
                    moduleSpecNumeric.text = "+" + mData.energyBonus;
                    moduleSpecNumericHeart.gameObject.SetActive(true);
                    break;
                case ModuleSpecialityData.Speciality.Discipline:
                    if (Game.instance.user.HasUnlockedWorkerWithSpeciality(spec.specialityUid))
                    {
                        moduleSpecImage.sprite = Game.instance.assets.GetTexture(spec.specialityUid);
                        moduleSpecName.text = Utils.FormatTitle(Game.instance.data.GetText(spec.specialityUid));
                        // Reads the ModuleData field named exactly as specialityUid through
                        // reflection, so a discipline uid must match a field name on that class.
                        Type type = mData.GetType();
                        FieldInfo fieldInfo = type.GetField(spec.specialityUid);
                        moduleSpecNumeric.text = fieldInfo.GetValue(mData).ToString();
                    }
                    else
                    {
                        selectionButton.enabled = false;
                        moduleInfoContent.gameObject.SetActive(false);
                        moduleUnavailableContent.gameObject.SetActive(true);
                        goldImage.gameObject.SetActive(false);
                        goldText.gameObject.SetActive(false);
                        soldOutText.gameObject.SetActive(false);
                        gemImage.gameObject.SetActive(false);
                        // Among the user's workers with that discipline above zero, names the one
                        // with the smallest xpScale. If none has it, unavailableInfo keeps
                        // whatever text it had.
                        Worker worker = Game.instance.user.Workers
                            .Where(x => x.GetDiscipline(spec.specialityUid) > 0)
                            .OrderBy(x => x.data.xpScale)
                            .FirstOrDefault();
                        if (worker != null) 
                            unavailableInfo.text = string.Format(Game.instance.data.GetText("module_card_worker_not_unlocked"), worker.data.name);
                    }
                    break;
                case ModuleSpecialityData.Speciality.Resource:
                    // Takes the first improvement whose first unlock entry is this speciality.
                    // First throws when nothing matches.
                    string improvementKey = Game.instance.data.ImprovementUnlocks.Where(x => x.Value[0].unlock == spec.specialityUid).First().Key;
                    ImprovementData improvementData = Game.instance.user.City.GetNextStepToUnlock(Game.instance.data.Improvements[improvementKey]);
                    // The resource counts as available only when the next step the city must
                    // unlock is that improvement itself. Otherwise the card names the improvement
                    // and level that come first.
                    if (improvementData.uid == improvementKey)
                    {
                        moduleSpecImage.sprite = Game.instance.assets.GetTexture(spec.specialityUid);
                        moduleSpecName.text = Utils.FormatTitle(Game.instance.data.GetText(spec.specialityUid));
                        moduleSpecNumeric.text = mData.capacity.ToString();
                    }
                    else
                    {
                        selectionButton.enabled = false;
                        moduleInfoContent.gameObject.SetActive(false);
                        goldImage.gameObject.SetActive(false);
                        goldText.gameObject.SetActive(false);
                        soldOutText.gameObject.SetActive(false);
                        gemImage.gameObject.SetActive(false);
                        moduleUnavailableContent.gameObject.SetActive(true);
                        unavailableInfo.text = string.Format(Game.instance.text.GetText("module_card_improvement_not_unlocked", true), Game.instance.data.FindImprovementName(improvementData), improvementData.level);
                    }
                    break;
                case ModuleSpecialityData.Speciality.Storage:
                    moduleSpecImage.sprite = Game.instance.assets.GetTexture("icon_chest");
                    moduleSpecName.text = Game.instance.text.GetText("module_card_storage", true);
                    moduleSpecNumeric.text = mData.storage.ToString();
                    break;
                // Specialities not listed above hide the spec row completely.
                default:
                    moduleSpecImage.gameObject.SetActive(false);
                    moduleSpecName.gameObject.SetActive(false);
                    moduleSpecNumeric.gameObject.SetActive(false);
                    break;
            }
            if (mData.type == "wall")
			{
			    // With no prefab, the deco loader shows the flat art on top of the wall, and its
			    // completion also marks the artwork loaded.
			    if (_cardPrefab == null) 
			    {
					decoImage.LoadAsync(Module.GetAssetName(mData.family, mData.level));
                    decoImage.onSetSprite += OnModuleLoaded;
				}

				decoImage.gameObject.SetActive(_cardPrefab == null);
				wallImage.gameObject.SetActive(true);
                wallImage.sprite = _wallSprite.sprite;
                // The flat loader is hidden because wallImage plus deco, or the prefab, take its
                // place.
                moduleImageLoader.gameObject.SetActive(false);
            }

			// Set last, so that glow uses the final _useSoldOutGlow. If the artwork has already
			// loaded, the glow is applied now; otherwise OnModuleLoaded applies it.
			_updateGlow = true;
			UpdateGlow();
        }	

		/// <summary>
		/// Does nothing until both flags are set. It either turns on the sold-out glow, copying
		/// moduleSpecGlow's settings, or turns off the glows it manages.
		/// </summary>
		private void UpdateGlow()
		{
			if (_updateGlow && _moduleHasLoaded)
			{
				if (_useSoldOutGlow && ((module != null && module.Data != null) || moduleData != null))
				{
					moduleSpecGlow.enabled = true;
					if (moduleData.type == "wall")
					{
						if (_wallGlow == null)
						{
							_wallGlow = wallImage.gameObject.AddComponent<UIGlow>();
							_wallGlow.CopyGlow(moduleSpecGlow);
						}
						else
						{
							_wallGlow.enabled = true;
						}
						if (_decoGlow == null)
						{
							_decoGlow = decoImage.gameObject.AddComponent<UIGlow>();
							_decoGlow.CopyGlow(moduleSpecGlow);
						}
						else
						{
							_decoGlow.enabled = true;
						}
					}
					if (_cardPrefab != null)
					{
						// Each call while sold out adds another UIGlow to the prefab's sprite
						// object, and particle objects in the prefab are deactivated.
						UIGlow glow = _moduleSpriteLoader.gameObject.AddComponent<UIGlow>();
						glow.CopyGlow(moduleSpecGlow);
                        ParticleSystem[] particles = _cardPrefab.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem particle in particles) particle.gameObject.SetActive(false);
                    }
				}
				else 
				{
					// The prefab glow is not touched here. The prefab itself is destroyed the next
					// time OnUpdateUI or Shutdown runs.
					moduleSpecGlow.enabled = false;
					if (_wallGlow != null)
					{
						_wallGlow.enabled = false;
					}
					if (_decoGlow != null)
					{
						_decoGlow.enabled = false;
					}
				}
			}
		}

        private void OnSelection()
        {
            selected = true;
        }
    }
}
