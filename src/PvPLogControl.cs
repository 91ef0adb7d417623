/*
 * Renders one line of the PvP battle feed and removes it after a timed fade. The caller assigns a
 * PvPLogData, and OnUpdateUI reads hero, stance and move data from it to build a rich-text line
 * with style prefixes, showing a skill icon for skill and interrupt entries. Initialize registers
 * UpdateFsm with the game scheduler and starts a state machine that holds the line and then lowers
 * its text alpha. The machine only advances while the data's fadeOut flag is set. When the machine
 * stops, the onFadedOut callback fires and the control destroys itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class PvPLogControl : ObjectControl
    {
        public enum Type
        {
            Battle,
            Result
        } 

        /// <summary>
        /// Holds everything one line needs; the control reads it back through the private
        /// properties below, so data must be a PvPLogData.
        /// </summary>
        public class PvPLogData
        {
            public PvPHero hero;
            public Type type;
            public PvPHeroView.FightStance stance;
            public Dictionary<string, object> moveData;
            public bool fadeOut;
            public Action<PvPLogControl> onFadedOut;
            /// <summary>
            /// Set only when a fight was won; it is then the winner named at the start of the line,
            /// while hero is the defeated side.
            /// </summary>
            public PvPHero victoryTarget;

            public PvPLogData(PvPHero hero, Type type, PvPHeroView.FightStance stance, object moveData, bool fadeOut = false, Action<PvPLogControl> onFadedOut = null, PvPHero victoryTarget = null)
            {
                this.hero = hero;
                this.type = type;
                this.stance = stance;
                // The as-cast yields null for any other object, so every stance except a lost Die
                // needs a Dictionary<string, object> with the keys it reads.
                this.moveData = moveData as Dictionary<string, object>;
                this.fadeOut = fadeOut;
                this.onFadedOut = onFadedOut;
                this.victoryTarget = victoryTarget;
            }
        }

        /// <summary>
        /// Hold phase: waits _fadeOutInTime seconds of frame time with the text untouched, then
        /// hands over to FadeOut with _fadeOutTime.
        /// </summary>
        private class FadeOutIn : State
        {
            private float _time;
            private float _fadeOutInTime;
            private float _fadeOutTime;
            private PvPLogControl _log;

            public FadeOutIn(PvPLogControl log, float fadeOutInTime, float fadeOutTime)
            {
                _log = log;

                _fadeOutInTime = fadeOutInTime;
                _fadeOutTime = fadeOutTime;
            }

            protected override Result Update()
            {
                // Time is compared before it is added, so the transition happens on the first
                // update after the hold has elapsed.
                if (_time >= _fadeOutInTime)
                    return Result.TransitionTo(new FadeOut(_log, _fadeOutTime));
                _time += Time.deltaTime;
                return Result.Continue;
            }
        }

        private class FadeOut : State
        {
            private float _time;
            private float _fadeOutTime;
            private PvPLogControl _log;

            public FadeOut(PvPLogControl log, float fadeOutTime)
            {
                _log = log;
                _fadeOutTime = fadeOutTime;
            }

            protected override Result Update()
            {
                // Returns Stop when the control or its text is gone or inactive, so no fading runs
                // against a missing target.
                if (_log == null || !_log.IsActive() || _log.text == null)
                    return Result.Stop;

                if (_log.text.color.a == 0)
                    return Result.Stop;

                _time += Time.deltaTime;
                // Lerp clamps to 0..1, so alpha falls linearly from 1 and holds at 0 once _time
                // reaches _fadeOutTime; with 0.5 seconds and a 0.1-second frame, alpha is 0.8
                // after the first update.
                var t = new Color(_log.text.color.r, _log.text.color.g, _log.text.color.b, Mathf.Lerp(1, 0, _time / _fadeOutTime));
                _log.text.color = t;
                return Result.Continue;
            }
        }

        public TextMeshProUGUI text;
        public ImageLoader skillIcon;

        private Machine machine;
        /// <summary>
        /// These are style prefix strings from StylesUtils, concatenated directly in front of the
        /// text they style.
        /// </summary>
        private string whiteColor = StylesUtils.MATERIAL_PVP_NONE;
        private string allyColor = StylesUtils.MATERIAL_PVP_ALLY;
        private string enemyColor = StylesUtils.MATERIAL_PVP_ENEMY;
        private string skillColor = StylesUtils.MATERIAL_PVP_SKILL;
        private string debuffColor = StylesUtils.MATERIAL_PVP_DEBUFF;
        private string powerFormat = "( <sprite=4> <font=\"Trans800 SDF\" material=Trans800 Yellow Glow>{0}</font> )";

        private PvPHero hero { get => (data as PvPLogData).hero; }
        private Type type { get => (data as PvPLogData).type; }
        private PvPHeroView.FightStance stance { get => (data as PvPLogData).stance; }
        private Dictionary<string, object> moveData { get => (data as PvPLogData).moveData; }
        private bool fadeOut { get => (data as PvPLogData).fadeOut; }
        private Action<PvPLogControl> onFadedOut { get => (data as PvPLogData).onFadedOut; }
        private PvPHero victoryTarget { get => (data as PvPLogData).victoryTarget; }

        protected override void Initialize()
        {
            base.Initialize();

            if (machine == null)
            {
                machine = new Machine("pvpLogFadeOut");
            }

            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
            // Holds the line for 3 seconds, then fades it over 0.5 seconds.
            machine.TransitionTo(new FadeOutIn(this, 3, .5f));
            // Paired with the removal in Shutdown, so each Initialize and Shutdown cycle adds and
            // removes the handler once.
            machine.onStop += OnMachineStop;
            text.color = Color.white;
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            if (machine != null)
            {
                machine.onStop -= OnMachineStop;
            }
            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
        }

        /// <summary>
        /// Forces an early end: a line still in its hold phase fades over 1 second instead, and a
        /// line already fading is stopped at once. PvPLogsControl calls this on overflow, so a
        /// repeated call on the same line cuts its fade short.
        /// </summary>
        public void LogFadeOut()
        {
            if (!machine.InIn<FadeOut>())
            {
                machine.TransitionTo(new FadeOut(this, 1));
            }
            else if (machine.InIn<FadeOut>())
            {
                machine.Stop();
            }
        }

        /// <summary>
        /// Runs when the machine stops; the owner is notified before the line is destroyed, so it
        /// can drop its reference.
        /// </summary>
        private void OnMachineStop(object sender, Machine.EventArgs e)
        {
            Utils.Fire(onFadedOut, this);
            Control.Destroy(this);
        }

        private void UpdateFsm()
        {
            // Lines created without fadeOut never advance their machine and so stay on screen.
            if (fadeOut)
            {
                if (machine.started)
                {
                    machine.Update();
                }
            }
        }

        /// <summary>
        /// Builds the text as the side style plus a name, then preColor and firstText, then
        /// secondColor and secondText.
        /// </summary>
        protected override void OnUpdateUI()
        {
            var preColor = whiteColor;
            var secondColor = whiteColor;
            var firstText = string.Empty;
            var secondText = string.Empty;              

            PvpPowerData power = null;
            // The icon is shown only for Skill and Interrupt, the two stances that load a power
            // asset below.
            skillIcon.gameObject.SetActive(stance == PvPHeroView.FightStance.Skill || stance == PvPHeroView.FightStance.Interrupt);
            switch (stance)
            {
                case PvPHeroView.FightStance.Buff:
                    // The long casts unbox, so the stored values must be boxed longs; oldPower
                    // 1200 and newPower 1500 show a gain of 300.
                    firstText = $"{Game.instance.text.GetText("pvp_power_gained")} <sprite=4> {Utils.abreviateNumber((long)moveData["newPower"] - (long)moveData["oldPower"])}";
                    secondColor = string.Empty;
                    secondText = type == Type.Result ? string.Format(powerFormat, Utils.abreviateNumber((long)moveData["newPower"])) : string.Empty;
                    break;
                case PvPHeroView.FightStance.Debuff:
                    // A loss is old minus new, so oldPower 1500 and newPower 1200 show 300.
                    firstText = $"{Game.instance.text.GetText("pvp_power_lost")} <sprite=4> {Utils.abreviateNumber((long)moveData["oldPower"] - (long)moveData["newPower"])}";
                    secondColor = string.Empty;
                    secondText = type == Type.Result ? string.Format(powerFormat, Utils.abreviateNumber((long)moveData["newPower"])) : string.Empty;
                    break;
                case PvPHeroView.FightStance.Interrupt:
                    // The interrupted power is looked up by the cancelledSkill key; its name comes
                    // first, after the white and skill prefixes combined.
                    power = Game.instance.data.FindPvPPower(moveData["cancelledSkill"] as string);
                    firstText = Game.instance.text.GetPvpPowerName(power);
                    preColor = whiteColor + skillColor;
                    
                    secondText = Game.instance.text.GetText("pvp_disrupted");
                    secondColor = whiteColor;

                    skillIcon.LoadAsync(power.assetName);
                    break;
                case PvPHeroView.FightStance.Skill:
                    firstText = Game.instance.text.GetText("pvp_triggered");
                    secondColor = skillColor;

                    power = Game.instance.data.FindPvPPower(moveData["skill"] as string);
                    secondText = Game.instance.text.GetPvpPowerName(power);

                    skillIcon.LoadAsync(power.assetName);
                    break;
                case PvPHeroView.FightStance.Break:
                    string itemUid = moveData["item"] as string;

                    firstText = Game.instance.text.GetText("pvp_broke");
                    secondColor = debuffColor;
                    secondText = Utils.FormatTitle(Game.instance.text.GetItemNameByUid(itemUid));

                    break;
                case PvPHeroView.FightStance.Die:
                    // victoryTarget is the winner, and hero is the defeated one named inside the
                    // pvp_defeated_target text.
                    if (victoryTarget != null) // win
                    {
                        // attPower belongs to the ally and defPower to the enemy, so each side's
                        // power is picked by its heroType.
                        var attPower = (long)moveData["attPower"];
                        var defPower = (long)moveData["defPower"];

                        string targetText = $"{(hero.heroType == PvPHero.HeroType.Ally ? allyColor : enemyColor) + hero.hero.data.name} {whiteColor}{(type == Type.Result ? string.Format(powerFormat, Utils.abreviateNumber(hero.heroType == PvPHero.HeroType.Ally ? attPower : defPower)) : string.Empty)}";
                        firstText = $"{(type == Type.Result ? string.Format(powerFormat, Utils.abreviateNumber(victoryTarget.heroType == PvPHero.HeroType.Ally ? attPower : defPower)) : string.Empty)} {string.Format(Game.instance.text.GetText("pvp_defeated_target"), targetText)}";
                    }
                    else // lose
                    {
                        preColor = debuffColor;
                        firstText = Game.instance.text.GetText("pvp_defeated");
                    }                      
                    
                    break;
            }

            text.gameObject.SetActive(true);
            // The leading name is the winner when victoryTarget is set and otherwise the acting
            // hero, each styled by its own side.
            text.text = $"{(victoryTarget != null ? victoryTarget.heroType == PvPHero.HeroType.Ally ? allyColor : enemyColor : hero.heroType == PvPHero.HeroType.Ally ? allyColor : enemyColor)}" +
                        $"{(victoryTarget != null ? victoryTarget.hero.data.name : hero.hero.data.name)} " +
                        $"{preColor}{firstText} " +
                        $"{secondColor}{secondText}"; 
        }       
    }
}
