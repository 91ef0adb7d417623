/*
 * Shows a detail panel for one hero. Assigning the hero property fills in the name, a localized
 * class label and a description taken from the dialog data. It also builds one tooltip per power
 * and one tinted icon per weapon proficiency, and starts loading the hero's DetailCard body prefab
 * asynchronously. Once the body has loaded, its SkeletonAnimation drives Update, which switches to
 * "idle2" after a random wait; AnimComplete then returns it to "idle". Either close button clears
 * the body and hides the panel before firing onClosing, while OnDestroy releases the loaded asset
 * and the button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Spine;

namespace Bellanor
{
    public class HeroDescriptionControl : Control
    {
        public RectTransform heroDescriptionPanel;
        public RectTransform powersContent;
        public RectTransform proficienciesContent;
        public DetailHeroSkillTooltipControl powerPrefab;
        public DetailHeroItemTypeControl proficiencyPrefab;
        public TMPro.TextMeshProUGUI heroName;
        public TMPro.TextMeshProUGUI heroClassType;
        public TMPro.TextMeshProUGUI heroDescription;
        public TMPro.TextMeshProUGUI heroPowersText;
        public TMPro.TextMeshProUGUI proficiencyText;
        public Color profiencyAColor;
        public Color profiencyBColor;
        public Color profiencyCColor;
        public RectTransform heroPrefabHolder;
        public ButtonController exitButton;
        public ButtonController clickCatcher;
        /// <summary>
        /// Fired through Utils.Fire as the last step of OnExit, after the body is destroyed and the
        /// panel is hidden.
        /// </summary>
        public Action onClosing;

        /// <summary>
        /// How the hero is presented: Card is the full-screen card opened by ViewHeroDescription.
        /// </summary>
        public enum Mode
        {
            Detail,
            Card
        }

        public Mode mode { get; set; }

        private Customer _hero;
        /// <summary>
        /// Stays null until OnLoadBody finds a SkeletonAnimation in the loaded body, and is reset
        /// to null by OnExit; Update does nothing while it is null.
        /// </summary>
        private SkeletonAnimation _skeletonAnim;
        /// <summary>
        /// Seconds since the last switch to "idle2"; Update compares it with
        /// _randomAnimTimerInterval and resets it to 0 after each switch.
        /// </summary>
        private float _idleTimerAnim = 0;
        private float _randomAnimTimerInterval;
        /// <summary>
        /// Handle for the async body load; UnloadBody releases it and sets it back to null, so a
        /// second call does nothing.
        /// </summary>
        private LoadingReference _bodyReference;

        /// <summary>
        /// Every assignment runs all four builders in this order, and each one dereferences the
        /// hero, so a non-null value is required.
        /// </summary>
        public Customer hero
        {
            get { return _hero; }
            set
            {
                _hero = value;
                UpdateHeroDescription();
                UpdateHeroPowers();
                UpdateHeroProficiencies();
                UpdateHeroChibi();
            }
        }

        protected override void Start()
        {
            base.Start();

            // Both bounds are ints, so Unity's integer Range is used and its upper bound is
            // exclusive: the first wait is a whole number of seconds from 5 to 9.
            _randomAnimTimerInterval = UnityEngine.Random.Range(5, 10);

            clickCatcher.onClick.AddListener(OnExit);

            exitButton.onClick.AddListener(OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            UnloadBody();

            clickCatcher.onClick.RemoveListener(OnExit);
            exitButton.onClick.RemoveListener(OnExit);
        }

        void Update()
        {
            if (_skeletonAnim != null)
            {
                _idleTimerAnim += Time.deltaTime;
                // The name check stops a second switch and a second Complete subscription while
                // "idle2" is still playing when the timer expires again.
                if (_idleTimerAnim > _randomAnimTimerInterval && _skeletonAnim.AnimationName != "idle2")
                {
                    _skeletonAnim.AnimationName = "idle2";
                    _skeletonAnim.Reset();
                    // AnimComplete removes itself from Complete, so each switch to "idle2" leaves
                    // exactly one subscription.
                    _skeletonAnim.state.Complete += AnimComplete;

                    // Later waits are whole seconds from 8 to 14, again because the integer
                    // overload excludes the upper bound.
                    _randomAnimTimerInterval = UnityEngine.Random.Range(8, 15);
                    _idleTimerAnim = 0;
                }
            }
        }

        void UpdateHeroDescription()
        {
            heroName.text = hero.data.name;
            heroClassType.text = hero.Type;

            // Each known class tag maps to its own localized key; any other tag, including null,
            // falls to "invalid_class".
            switch (hero.data.classtype)
            {
                case "rogue":
                    heroClassType.text = Game.instance.text.GetText("class_rogue");
                    break;
                case "fighter":
                    heroClassType.text = Game.instance.text.GetText("class_fighter");
                    break;
                case "magic":
                    heroClassType.text = Game.instance.text.GetText("class_magic");
                    break;
                default:
                    heroClassType.text = Game.instance.text.GetText("invalid_class");
                    break;
            }

            // The description is looked up under the hero's Uid followed by "_description".
            heroDescription.text = Game.instance.data.GetDialog(hero.Uid + "_description");
        }

        void UpdateHeroPowers()
        {
            heroPowersText.text = Game.instance.text.GetText("powers");

            foreach (Customer.PowerInfo pi in hero.PowersInfo)
            {
                DetailHeroSkillTooltipControl tooltip = Clone(powerPrefab);
                tooltip.SetParent(powersContent);

                // Name and description are joined by a newline, and the joined text is then used
                // as a format string whose {0} receives the modifier value.
                string text = string.Format("{0}\n{1}", Game.instance.text.GetPowerName(pi.power), Game.instance.text.GetPowerDescription(pi.power));

                // If the text contains "%", the modifier is shown as a rounded absolute
                // percentage: -0.25 becomes -25, then 25, giving "25%". Otherwise the raw
                // modifierValue is printed.
                bool hasPercent = Utils.FastIndexOf(text, "%") >= 0;
                tooltip.tooltipDescription = string.Format(text, (hasPercent) ? Math.Abs(Mathf.RoundToInt((float)pi.power.modifierValue * 100)).ToString() : pi.power.modifierValue.ToString());

                if (pi.power.condition == "leader")
                {
                    tooltip.tooltipDescription = tooltip.tooltipDescription + " " + Game.instance.text.GetText("power_condition_leader");
                }

                // The last character of the power uid selects the tier. A uid ending in "2" has
                // that digit stripped from the icon key and gets silver_shield. A non-digit ending
                // keeps the full uid and gets blue_shield, and digits other than 1 to 3 load no
                // background.
                string postfix = pi.power.uid.Substring(pi.power.uid.Length - 1);
                int val = 0;
                bool isNumeric = Int32.TryParse(postfix, out val);

                // These two uids use the bare uid as the icon key instead of a "heroes_skill"
                // name.
                if (pi.power.uid == "_lootfinder" || pi.power.uid == "_evasion")
                    tooltip.image.LoadAsync(pi.power.uid);
                else
                    tooltip.image.LoadAsync((isNumeric) ? "heroes_skill_" + pi.power.uid.Substring(0, pi.power.uid.Length - 1) : "heroes_skill" + pi.power.uid);

                if (isNumeric)
                {
                    switch (val)
                    {
                        case 1:
                            tooltip.background.LoadAsync("bronze_shield");
                            break;
                        case 2:
                            tooltip.background.LoadAsync("silver_shield");
                            break;
                        case 3:
                            tooltip.background.LoadAsync("gold_shield");
                            break;
                    }
                }
                else
                {
                    tooltip.background.LoadAsync("blue_shield");
                }
            }
        }

        void UpdateHeroProficiencies()
        {
            proficiencyText.text = Game.instance.text.GetText("proficiency_title");
            // Walks every grade in Customer.PROFICIENCIES and adds one icon per weapon type at
            // that grade. Grades A, B and C get the matching inspector color; any other grade
            // keeps the prefab's color.
            foreach (string prof in Customer.PROFICIENCIES)
            {
                foreach (string type in hero.GetWeaponsProficiencies(prof))
                {
                    DetailHeroItemTypeControl item = Clone(proficiencyPrefab);
                    item.SetParent(proficienciesContent);

                    switch (prof)
                    {
                        case "A":
                            item.image.SetColor(profiencyAColor);
                            break;
                        case "B":
                            item.image.SetColor(profiencyBColor);
                            break;
                        case "C":
                            item.image.SetColor(profiencyCColor);
                            break;
                    }

                    item.image.LoadAsync("itemtype_" + type);
                }
            }
        }

        void UpdateHeroChibi()
        {
            // The body asset key is the hero's miniAsset with "DetailCard" appended.
            string heroAsset = hero.data.miniAsset + "DetailCard";
            _bodyReference = new LoadingReference();
            // The handler is attached before LoadAsync is called, so it is already in place when
            // the result is raised.
            _bodyReference.OnAsyncResult += OnLoadBody;
            _bodyReference.LoadAsync(heroAsset, typeof(GameObject));
        }

        void OnLoadBody(LoadResult result)
        {
            if (result == LoadResult.Success)
            {
                // A new instance is created from the loaded reference. It is parented with
                // worldPositionStays false so it keeps its own local layout under
                // heroPrefabHolder, and it is renamed after the reference.
                GameObject bodyPrefab = _bodyReference.Instanciate<GameObject>();
                _skeletonAnim = bodyPrefab.GetComponentInChildren<SkeletonAnimation>();
                if (bodyPrefab != null)
                {
                    bodyPrefab.transform.SetParent(heroPrefabHolder.transform, false);
                    bodyPrefab.name = _bodyReference.name;
                }
            }
        }

        /// <summary>
        /// Restores the looping "idle" animation and unsubscribes, so the next switch in Update
        /// starts with a fresh subscription.
        /// </summary>
        void AnimComplete(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            _skeletonAnim.AnimationName = "idle";
            _skeletonAnim.Reset();
            state.Complete -= AnimComplete;
        }

        /// <summary>
        /// Detaches OnLoadBody before unloading so that no load result reaches a destroyed control.
        /// </summary>
        void UnloadBody()
        {
            if (_bodyReference != null)
            {
                _bodyReference.OnAsyncResult -= OnLoadBody;
                _bodyReference.Unload();
                _bodyReference = null;
            }
        }

        void OnExit()
        {
            // Destroying the children removes the body instance. _skeletonAnim is cleared right
            // after so Update stops touching the destroyed animation, but the loaded asset itself
            // is only released in OnDestroy.
            Utils.DestroyChildren(heroPrefabHolder);
            _skeletonAnim = null;
            heroDescriptionPanel.gameObject.SetActive(false);
            Utils.Fire(onClosing);
        }
    }
}
