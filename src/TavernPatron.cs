/*
 * Wraps either a quest or an adventure offer behind one type tag, which the constructor that ran
 * sets. The accessor for the other kind returns null, and customer always returns null.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class TavernPatron : NetworkObject
	{
        public enum TavernPatronType
        {
            Quest,
            Adventure,
            Unknown
        }

        public TavernPatron(QuestData questData)
        {
            _type = TavernPatronType.Quest;
            _questData = questData;
        }

        public TavernPatron(AdventureData adventureData)
        {
            _type = TavernPatronType.Adventure;
            _adventureData = adventureData;
        }

        public TavernPatronType type
        {
            get { return _type; }
        }

        public AdventureData adventureData
        {
            get { return _adventureData; }
        }

        public QuestData questData
        {
            get { return _questData; }
        }

        public Customer customer
        {
            get { return null; }
        }

        AdventureData _adventureData;
        QuestData _questData;
        TavernPatronType _type = TavernPatronType.Unknown;
    }

}
