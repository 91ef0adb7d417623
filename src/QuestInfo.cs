/*
 * Holds the state a preparation screen shares among its controls: the selected quest data,
 * adventure data or quest, the chosen floor and the quester list. It also holds powers compiled
 * from that list, rebuilt whenever the list or one of its members changes.
 */
using System;
using System.Linq;

namespace Bellanor
{
	public class QuestInfo : NetworkObject
    {
		public FieldList<Customer> questers;
		public Quest.CompiledPowers compiledPowers;

		/// <summary>
		/// Untyped; the three properties below cast it with as and return null when it holds
		/// another type.
		/// </summary>
		public object data;
		public Field<long> floor;

		public Action onQuestLeaderChange = null;
		/// <summary>
		/// Starts at floor 1 and compiles powers from the quester list as it stands when
		/// constructed.
		/// </summary>
		public QuestInfo(object data)
        {
            this.data = data;
            floor.value = 1;

            compiledPowers = new Quest.CompiledPowers(questers.ToList());

            questers.onChange += OnQuestersChange;
            questers.onChildChange += OnQuesterChange;
        }


        private void OnQuestersChange(object sender, CallbackArg e)
        {
            // Rebuilding on every change keeps compiledPowers aligned with the current questers,
            // which the detail panel reads by index.
            compiledPowers = new Quest.CompiledPowers(questers.ToList());
        }


        private void OnQuesterChange(object sender, CallbackArg e)
        {
            compiledPowers = new Quest.CompiledPowers(questers.ToList());
        }

        public Quest quest
        {
            get { return data as Quest; }
        }

        public QuestData questData
        {
            get { return data as QuestData; }
        }

        public AdventureData adventureData
        {
            get { return data as AdventureData; }
        }
    }
}
