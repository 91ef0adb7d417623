/*
 * Tutorial progress flags built on the Flags base. SetAllFlags sets every bit of all eight flags
 * locally and sends one SetTutorial command per flag. HasBeenSkipped tests the skip mask in Flag1.
 */
using System;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Tutorials : Flags
	{
		public Tutorials()
		{
		}

		public void SetAllFlags()
		{
			// -1 has every bit set, so every tutorial mask, the skip mask included, tests as set
			// afterwards.
			this.Flag1.value = -1;
			this.Flag2.value = -1;
			this.Flag3.value = -1;
			this.Flag4.value = -1;
			this.Flag5.value = -1;
			this.Flag6.value = -1;
			this.Flag7.value = -1;
			this.Flag8.value = -1;
			
			for(int i=0;i<8;++i)
			{
				var send = new ServerCommand();
				// Each of the eight commands sends flag -1 with value true.
				send.Send("command", "SetTutorial", "flag", -1, "value", true);
			}
			
			// The level ends unchanged, but each assignment goes through the Level field, so
			// anything reacting to that field sees two changes.
			Game.instance.user.Level.value++;
			Game.instance.user.Level.value--;
		}

		public bool HasBeenSkipped()
		{
			// True only when all bits of the skip mask are set in Flag1.
			return (this.Flag1.value & (long)Tutorial.TutorialMask.TUTORIAL_SKIPPED) == (long)Tutorial.TutorialMask.TUTORIAL_SKIPPED;
		}

	}
}
