namespace Bellanor
{
	/// <summary>
	/// Music and ambiance tracks; SoundManager maps each to its bank name.
	/// </summary>
	public enum eMusicId
	{
		eInvalidMusicId = -1,
		eMusic_Navigation = 0,
		eMusic_City,
		eMusic_Tavern,
		eMusic_ChestAmbiance,
		eMusic_StartQuest,
		eMusic_QuestSuccess,
		eMusic_QuestFailure,
		eMusic_PvpBattlePreparation,
		eMusic_PvpBattle,
	}
}
