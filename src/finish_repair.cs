/*
 * Time-delayed step tied to the user's tutorial investment. It counts as done, both before
 * starting and when checked for finishing, once that investment reaches the cityUnlockInvestTotal
 * constant.
 */
using UnityEngine;

namespace Bellanor
{
    public class finish_repair : TimeDelayTutorial
    {
        public finish_repair()
        {
            _tutorialName = "TutorialFinishRepair";
        }

        protected override bool AlreadyCompleted()
        {
            return Game.instance.user.TutorialInvest >= Game.instance.data.Constants.cityUnlockInvestTotal;
        }

        public override bool TutorialFinished()
        {
            return Game.instance.user.TutorialInvest >= Game.instance.data.Constants.cityUnlockInvestTotal;
        }
    }
}
