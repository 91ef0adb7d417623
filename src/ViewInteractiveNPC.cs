/*
 * On init, runs the base init, then clones the NPC dialog control and shows it full screen. The
 * NPC and OnClose setters only forward to that control once it exists. Values set before
 * OnViewInit are dropped rather than stored.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class ViewInteractiveNPC : View
    {
        public InteractiveNPCControl interactiveNpcControlPrefab;
        public InteractiveNPCControl interactiveNpcControl {get; set;}
		public InteractiveNPC NPC
        {
            set
            {
                // Has no getter; a value assigned before init is lost.
                if(interactiveNpcControl != null)
                    interactiveNpcControl.NPC = value;
            }
        }

		public Action OnClose
        {
            set
            {
                if(interactiveNpcControl != null)
                    interactiveNpcControl.OnClose = value;
            }
        }

		protected override void OnViewInit()
        {
			base.OnViewInit();

            interactiveNpcControl = Control.Clone (interactiveNpcControlPrefab);
            
			WindowManager.instance.SetFullScreenWindow(interactiveNpcControl);
		}
	}
}
