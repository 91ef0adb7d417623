/*
 * Shows a level-up bubble that opens the worker's detail view when clicked. _visible records
 * whether the bubble should be shown. FadeIn plays the scale-in trigger and, when views are idle,
 * a bubble sound. PopIn jumps straight to the idle trigger, and FadeOut plays scale-out. Both show
 * paths return early unless the user can speak to a visitor. Start hides the object unless it was
 * already made visible, and OnEnable replays the idle state so a reactivated bubble comes back
 * shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Bellanor
{
    public class WorkerLevelUpControl : Control
    {
        public TextMeshProUGUI contextText;
        public Button contextButton;
        public Image shieldImage;
        public Image bubbleImage;
        private bool _visible = false;
        private Animator _animation = null;
        /// <summary>
        /// Fetches the Animator lazily, so FadeIn or PopIn can run before Start.
        /// </summary>
        private Animator anim
        {
            get
            {
                if (_animation == null)
                {
                    _animation = GetComponent<Animator> ();
                }
                return _animation;
            }
        }
        public Worker worker { get; set; }

        protected override void Start()
        {
            base.Start();
            contextText.text = Game.instance.text.GetText("level_up");
            contextButton.onClick.AddListener(OnLevelUpClick);
            if (!_visible)
            {
                gameObject.SetActive(false);
            }
        }

        void OnEnable()
        {
            base.OnEnable ();
            if (_visible)
            {
                PopInInternal();
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            contextButton.onClick.RemoveListener(OnLevelUpClick);
        }

        private void OnLevelUpClick()
        {
            ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
            view.worker = worker;
            view.ViewShow();
        }        

        public void FadeIn()
        {
			if (!Game.instance.user.CanSpeakToVisitor ())
			{
				return;
			}

            if (!_visible)
            {
				gameObject.SetActive(true);
                _visible = true;
                anim.SetTrigger ("scaleIn");
				if (Game.instance.views.IsIdle()) {
					Game.instance.soundManager.PlaySound (eSoundId.eSFX_Bubble);
				}
            }
        }

		private void PopInInternal()
		{
			gameObject.SetActive(true);
			_visible = true;
			anim.SetTrigger ("idle");
		}

		public void PopIn()
		{
			if (!Game.instance.user.CanSpeakToVisitor ())
			{
				return;
			}

			if(!_visible) {
				PopInInternal ();
			}
		}

        /// <summary>
        /// Only clears _visible and fires the trigger; the object itself stays active.
        /// </summary>
        public void FadeOut()
        {
            if (_visible)
            {
                _visible = false;
                if (anim != null)
                {
                    anim.SetTrigger("scaleOut");
                }                
            }            
        }

		public void SetColor(Color c)
		{
			// The text stays visible only for nearly opaque colors (alpha above 0.9). Alpha 0.5
			// still tints the shield and bubble but hides the text.
			contextText.gameObject.SetActive (c.a > 0.9f);
			shieldImage.color = c;
			bubbleImage.color = c;
		}
    }
}
