/*
 * Works out and caches a party's combined power, size limit and quest duration multiplier from its
 * member list. Power is summed once per member list: AddMember clears the cached total, and the
 * next read of Power rebuilds it. That rebuild also sets the duration multiplier, which is why
 * DurationMultiplier reads Power first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
public class PartyInfo
{
	public List<Customer> _members;
	private long _power;
	/// <summary>
	/// Starts at 1 and changes only inside the Power getter.
	/// </summary>
	private double _durationMultiplier = 1;
	/// <summary>
	/// Set from the first member on first read and then kept; it stays null and is retried while
	/// the party is empty.
	/// </summary>
	private Customer _leader;

    public PartyInfo()
    {
        _members = new List<Customer>();
    }

	public void AddMember(Customer hero)
	{
		_members.Add(hero);
		// Zero marks the total as stale, so the next Power read recomputes it with the new member.
		_power = 0;
	}

    public Customer GetMemberAt(int index)
    {
        if (index >= 0 && index < NumberOfMembers)
            return _members[index];
        else
            return null;
    }

    public Customer Leader
    {
		get 
		{ 
			if (_leader == null)
			{
				_leader = _members.FirstOrDefault();
			}

			return _leader;
		}
    }

    public long NumberOfMembers
    {
        get{ return _members.Count; }
    }

    public long MaximumMembers
    {
        get
        {
            if (Leader != null)
                return Leader.maximumQuestCompanions + 1;
            else
                return 1;
        }
    }

    public double DurationMultiplier
    {
        get
        {
            // Reading Power here triggers the rebuild that may set _durationMultiplier.
            if (Power > 0)
                return _durationMultiplier;
            else
                return 1;
        }
    }

    public long Power
    {
        get
        {
            // A total that really comes to 0 is never cached, so it is recomputed on every read.
            if (_power == 0)
            {
                var powers = new Bellanor.Quest.CompiledPowers(_members.ToList());
                for (var i = 0; i < _members.Count; ++i)
                {
                    var hero = _members[i];
                    var heroPowers = powers.heroes[i];
                    Customer.HeroPowerInfo heroPowerInfo = hero.GetHeroPowerInfo(heroPowers);
                    var powerFloat = heroPowerInfo.power;

                    // Party bonus
                    powerFloat *= 1 + heroPowers.party_survival * (_members.Count - 1);

                    _power += System.Convert.ToInt64(Math.Floor(powerFloat));

					// Only the first member's speedrun powers count, and only at or above their
					// level requirement; if several match, the last one in the list wins.
					if (i == 0 && hero.PowersInfo != null) 
					{
						foreach (Customer.PowerInfo powerInfo in hero.PowersInfo) 
						{
							if(powerInfo.power.uid.StartsWith("speedrun") && hero.Level >= powerInfo.levelReq)
							{
								_durationMultiplier = powerInfo.power.modifierValue;
							}
						}
					}
                }
            }

            return _power;
        }
    }
}
}
