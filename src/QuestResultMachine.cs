/*
 * Holds the result screen's states for one QuestResultControl and exposes its quest, animation and
 * hero list to them. It runs at a third of the base animation speed and enters QuestResultInit as
 * soon as it is constructed.
 */
using System.Collections.Generic;

namespace Bellanor
{
public class QuestResultMachine : Machine
{
	public override float animationSpeed => base.animationSpeed * 0.33f;

	private QuestResultControl							_questResultControl;
	public Quest										quest 		 	=> _questResultControl.quest;
	public UnityEngine.Animation						anim 		 	=> _questResultControl.anim;
	public List<QuesterResultControl>					questersList	=> _questResultControl.questersList;
	public QuestResultControl							Context			=> _questResultControl;

	public QuestResultMachine(string name, QuestResultControl questResultControl) : base(name)
	{
		_questResultControl = questResultControl;

		TransitionTo<QuestResultInit>();
	}
}
}
