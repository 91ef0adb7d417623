/*
 * A level-up popup. Start reads the fame level data for the user's current level, fills the texts
 * with its gem reward, picks up to three decoration modules unlocked at this level to preview, and
 * locks the HUD gems display. Exit is blocked until the animator reaches "AnimFinished"; after
 * that, OnExit fires the callback and removes the current fullscreen window. OnDestroy plays the
 * gems effect toward the HUD, unlocks the HUD gems and fires the callback, which OnExit has
 * already cleared if it ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
    public class PlayerLevelUpPopupControl : Control
    {
        public TextMeshProUGUI levelUp;
        public TextMeshProUGUI playerLevel;
        public TextMeshProUGUI reward1;
        public TextMeshProUGUI reward2;
        public ButtonController exitButton;
        public ButtonController exitPanel;
        public Animator animator;
        public ImageLoader decoration1;
        public ImageLoader decoration2;
        public ImageLoader decoration3;
        public RectTransform decoPanel1;
        public RectTransform decoPanel2;
        public RectTransform decoPanel3;
        public Image gemImage;
        public TextMeshProUGUI gemsAmountText;

        public Action callback { get; set; }
        private bool _canExit = false;
        private FameLevelData _fData;

        protected override void Start()
        {
            base.Start();

            _fData = Game.instance.data.GetFameLevel(Game.instance.user.Level);
            Game.instance.playerHud.isGemsLocked = true;

            levelUp.text = Game.instance.text.GetText("level_up", true).ToUpper();
            // Shows the previous level at first; levelUpText later replaces it with the current
            // level.
            playerLevel.text = (Game.instance.user.Level - 1).ToString();
            reward1.text = Game.instance.text.GetText("level_up_reward_decoration", true);
            reward2.text = string.Format(Game.instance.text.GetText("level_up_reward_gems", true), _fData.gems);

            gemsAmountText.text = string.Format("x{0}", _fData.gems);

            List<ModuleData> modulesTmp = new List<ModuleData>();
            // Takes the first entry of each module list; an empty list would make the index throw.
            foreach (KeyValuePair<string, List<ModuleData>> kvp in Game.instance.data.Modules)
            {
                modulesTmp.Add(kvp.Value[0]);
            }
            long userLevel = Game.instance.user.Level;
            
            // Keeps modules whose levelRequirement equals the user's level, whose speciality is
            // Appeal, and whose maximum and energyCapacity are both above zero.
            modulesTmp = modulesTmp.Where(x => userLevel == x.levelRequirement 
                && Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Appeal 
                && x.maximum > 0 && x.energyCapacity > 0).ToList();

            // Sorts by descending cost: costs 100, 500 and 250 become 500, 250, 100, so the three
            // most expensive are previewed.
            modulesTmp.Sort((ModuleData x, ModuleData y) => { return y.cost.CompareTo(x.cost); });

            ModuleData m1 = null;
            ModuleData m2 = null;
            ModuleData m3 = null;
            if (modulesTmp.Count > 0)
                m1 = modulesTmp[0];
            if (modulesTmp.Count > 1)
                m2 = modulesTmp[1];
            if (modulesTmp.Count > 2)
                m3 = modulesTmp[2];

            decoPanel1.gameObject.SetActive(m1 != null);
            decoPanel2.gameObject.SetActive(m2 != null);
            decoPanel3.gameObject.SetActive(m3 != null);
            // The decoration reward line is hidden when no module qualifies.
            reward1.gameObject.SetActive(m1 != null);

            if (m1 != null)
                decoration1.LoadAsync(Module.GetAssetName(m1.family, m1.level));

            if (m2 != null)
                decoration2.LoadAsync(Module.GetAssetName(m2.family, m2.level));

            if (m3 != null)
                decoration3.LoadAsync(Module.GetAssetName(m3.family, m3.level));

            exitButton.onClick.AddListener( OnExit );
            exitPanel.onClick.AddListener( OnExit );
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Game.instance.fxManager.GemsFxToGemsTarget(_fData.gems, gemImage.transform.position, 
                WindowManager.instance.stacksManager.fullscreenStack.baseCanvas.worldCamera);

            // Releases the HUD gems lock set in Start, after the effect has been launched.
            Game.instance.playerHud.isGemsLocked = false;

            exitButton.onClick.RemoveListener( OnExit );

            Utils.Fire(callback);
        }

        void Update()
        {
            if (_canExit == false)
            {
                // Polls animator layer 0 every frame until it is in the state named AnimFinished.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("AnimFinished"))
                {
                    PrepareToExit();
                }
            }
        }

        void OnExit()
        {
            // Clicks made before the animation finishes are ignored.
            if (_canExit == true)
            {
                Utils.Fire(callback);
                callback = null;
                WindowManager.instance.RemoveCurrentFullScreenWindow();
            }
        }

        void PrepareToExit()
        {
            _canExit = true;

            // Once exit is allowed, the full-panel exit button is hidden, and only exitButton
            // remains.
            exitPanel.gameObject.SetActive(false);
        }

        public void levelUpText()
        {
            playerLevel.text = Game.instance.user.Level.ToString();
        }
    }
}
