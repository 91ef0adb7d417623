/*
 * Holds the current tutorial and hands it to the pointer; only a real change forwards it and fires
 * onTutorialChange with the new value.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class TutorialController : Control
	{
		public TutorialPointerController pointer;
		public Action<Tutorial> onTutorialChange;
		Tutorial _tutorial;

		public Tutorial tutorial
		{
			get { return _tutorial; }
			set
			{
				if (_tutorial != value)
				{
					_tutorial = value;
					pointer.tutorial = value;
                    
                    Utils.Fire(onTutorialChange, _tutorial);
				}
			}
		}
	}
}
