/*
 * Builds and refreshes a fixed row of six quester slots for the quest whenever questInfo is
 * assigned.
 */
using UnityEngine;
using TMPro;

namespace Bellanor
{
	public class QuestersControl : Control
	{
		public RectTransform questersContent;
		public QuesterControl questerPrefab;

		private QuesterControl[] questers = new QuesterControl[6];

		private QuestInfo _questInfo;
		public QuestInfo questInfo
		{
			get { return _questInfo; }
			set { _questInfo = value; UpdateUI(); }
		}

		protected override void Start()
		{
			base.Start();
		}

		void UpdateUI()
		{
			// Slots are cloned on first use and tagged with their index. A slot with no data
			// receives questInfo, while a slot that already has data is only refreshed and keeps
			// its existing data.
			for (int i = 0; i <= 5; ++i)
			{
				if (questers[i] == null)
				{
					questers[i] = Clone<QuesterControl>(questerPrefab);
					questers[i].SetParent(questersContent);
					questers[i].questerIndex = i;
				}

                if (questers[i].data == null)
                {
                    questers[i].data = questInfo;
                }
                else
                {
                    questers[i].UpdateUI();
                }
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
