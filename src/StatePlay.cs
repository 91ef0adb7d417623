using UnityEngine;
using System;

namespace Bellanor
{
     public class StatePlay : State
     {
          public StatePlay() { }

          protected override void TransitionIn(State previous)
          {
              Game.instance.user.Init();
               Game.instance.ServerProcessMessage = true;

#if UNITY_EDITOR || SHOPHEROES_BETA
               if (!Bootstrap.instance.buildSettings.IsDevVersion() &&
                    AuthenticationManager.instance.facebookEnable &&
                    AuthenticationManager.instance.currentAuthentication is AuthenticationDev &&
                    string.IsNullOrEmpty(Game.instance.user.FacebookId))
               {
                    OkCancelPopupControl.ShowDialog(String.Format("dev account will be disable soon, you need to link \'{0}\' with facebook to keep your progression.", Game.instance.user.PlayerName), OnLinkDialog, true);
               }
               else
#endif
               {
                    Game.instance.gameMachine.TransitionTo<StateWorkshop>();
               }
          }

          private void OnLinkDialog(bool ok)
          {
               if (ok)
               {
                    AuthenticationManager.instance.Link("facebook", OnLinkDone, true);
               }
	          else
	          {
                    Game.instance.gameMachine.TransitionTo<StateWorkshop>();
	          }
          }

          private void OnLinkDone(Authentication.LinkResult result)
          {
               Game.instance.gameMachine.TransitionTo<StateWorkshop>();
          }
     }
}
