/*
 * Shows a quest hero as a clickable character. Once loaded, it listens for changes to the hero's
 * quest, puts a quest icon on its bubble and runs arrival handling straight away. Clicks open the
 * tavern patron view only after an arrival where the hero is not on a quest and not back from one.
 * When the hero starts a quest, the character walks out and is destroyed.
 */
using UnityEngine;

namespace Bellanor
{
    public class HeroQuestAI : BaseAI
    {
        public eFloorId targetId;
        public bool backFromQuest = false;
        bool _canClick = false;
        bool _goOutAfterArrived = false;

        public Customer hero { get; set; }

        protected override void OnStart()
        {
            // hero must be set before loading finishes, since it is used here without a null
            // check.
            hero.QuestAt.onChange += OnQuestAtChangeHero;
            
            _bubble.UpdateInnerImage("icon_quest", false);
            _bubble.UpdateInnerImageScale(new Vector3(2, 2, 1));
            _bubble.OnClick += OnInputMouseUpAsButton;
            OnArrivedAtTarget();
            PlayAnimation(IDLE_ANIM);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            _bubble.OnClick -= OnInputMouseUpAsButton;
            if (hero != null) hero.QuestAt.onChange -= OnQuestAtChangeHero;
        }

        protected override void OnInputMouseUpAsButton() {

            if (!_canClick) return;

            ViewTavernPatron v = Game.instance.views.ViewCreate<ViewTavernPatron>();
            v.hero = hero;
            v.ViewShow();
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
        }

        /// <summary>
        /// Also disables clicks, so the bubble cannot reopen the view while the character is
        /// leaving.
        /// </summary>
        void OnQuestAtChangeHero(object sender, CallbackArg e) {
            if (hero.InQuest) {
                GoOutAndDestroy();
                _canClick = false;
            }
        }

        protected override void OnArrivedAtTarget() {

            base.OnArrivedAtTarget();

            if (_goOutAfterArrived) {
                GoOutAndDestroy();
                return;
            }

            if (hero.InQuest || backFromQuest) 
                return;

            _canClick = true;
            // Instances restored through Load pop their bubble in, while new ones scale it in.
            if (_loaded) {
                _bubble.PopIn();
            } else {
                _bubble.ScaleIn();
            }
        }
    }
}
