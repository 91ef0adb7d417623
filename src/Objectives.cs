/*
 * Tutorial objectives that report completion from Update and display text from GetDescription,
 * reading live state from Game.instance. Each constructor parses its target and finds any worker
 * or inventory item once, then keeps that reference for polling. The description text is cached
 * and rebuilt only when the tracked worker XP or crafted count changes.
 */
using System;
using UnityEngine;
using Bellanor;

namespace Bellanor
{
    abstract class IObjective
    {
        public abstract bool Update();
        public abstract string GetDescription();
    }

    class LevelUpWorkerObjective : IObjective
    {
        string _text;
        string _workerUid;
        Worker _worker;
        long _levelTarget = -1;
        long _lastXp = -1;
        long _startXp = -1;

        /// <summary>
        /// Expects "workerUid=level"; for example "w1=5" gives uid "w1" and target level 5.
        /// Debug.Assert only logs, so a bad string is not stopped here, and a failed TryParse
        /// writes 0 into _levelTarget.
        /// </summary>
        public LevelUpWorkerObjective(string workerNameAndLevel)
        {
            var items = workerNameAndLevel.Split('=');
            Debug.Assert(items.Length == 2);
            _workerUid = items[0];
            bool success = long.TryParse(items[1], out _levelTarget);
            Debug.Assert(success);

            _worker = Game.instance.user.FindWorkerByUid(_workerUid);
            _startXp = _worker.Xp;
        }
        public override string GetDescription()
        {
            // _lastXp starts at -1, so the first call builds the text. The format gets the
            // worker's name, the target level and the XP still needed; for example nextLevelXp 150
            // and Xp 120 give 30.
            if (_lastXp != _worker.Xp && _worker.Xp >= _startXp)
            {
                _text = String.Format(Game.instance.text.GetText("tutorial_levelup_worker_desc", true), _worker.data.name, _levelTarget, _worker.nextLevelXp-_worker.Xp);
                _lastXp = _worker.Xp;
            }

            return _text;
        }
        public override bool Update()
        {
            return _worker.Level >= _levelTarget;
        }
    }

    class LevelUpPlayerObjective : IObjective
    {
        string _text;
        long _levelTarget = -1;
        public LevelUpPlayerObjective(string level, string description)
        {
            bool success = long.TryParse(level, out _levelTarget);
            Debug.Assert(success);

            _text = Game.instance.text.GetText(description, true);
        }
        public override string GetDescription()
        {
            return _text;
        }
        public override bool Update()
        {
            return (long)Game.instance.user.Level >= _levelTarget;
        }

    }

    // craftables need to be unlocked
    class UnlockItemObjective : IObjective
    {
        string _text;
        string _desc;
        InventoryItem _ii;
        ItemUnlockData _unlockData;
        long _lastCrafted = -1;
        public UnlockItemObjective(string itemUid, string description)
        {
            foreach (var ii in Game.instance.user.Inventory)
            {
                // Searches unlock slots 1 to 5 of each item for a bonus equal to itemUid. The
                // break leaves only this inner loop, so a later matching item replaces an earlier
                // one.
                for(long index = 1; index < 6; index++)
                {
                    var unlockData = ii.GetUnlock(index);
                    if (unlockData != null && unlockData.bonus == itemUid)
                    {
                        _ii = ii;
                        _unlockData = unlockData;
                        break;
                    }
                }
            }

            _desc = Game.instance.text.GetText(description, true);
        }
        public override string GetDescription()
        {
            // _text is written only by Update, so it is null until Update has run once.
            return _text;
        }
        public override bool Update()
        {
            if (_unlockData != null && _unlockData.type == ItemUnlockData.Type.Recipe)
            {
                // Crafts still needed; for example required 10 and Crafted 7 give 3. The objective
                // completes once this reaches 0 or below.
                long progress = _unlockData.required - _ii.Crafted;
                if (_ii.Crafted != _lastCrafted)
                {
                    var itemName = _ii.itemData.name;
                    var unlockName = Game.instance.data.items[_unlockData.bonus].name;
                    _text = string.Format(_desc, unlockName, progress, itemName);
                    _lastCrafted = _ii.Crafted;
                }
                return progress < 1;
            }
            else
            { 
                // Reached when no recipe unlock matched itemUid; the objective then reports
                // completion at once.
                _text = "wrong objective, see a programmer";
                return true;
            }
        }
    }
}
