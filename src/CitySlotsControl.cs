/*
 * Picks which city improvements appear as HUD slots and keeps the list view in step with the city.
 * UpdateUI runs at start and on every city change. It ranks invested next-tier improvements by how
 * much remains, gives the mayor's pick the first place and fills toward maxSlots. It then tops up
 * to minSlots from current improvements and sorts the view. A change to the city name spawns a
 * copy of the particle effect under fxLocation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;
using System.Linq;

namespace Bellanor
{
  public class CitySlotsControl : Control
  {
    public ListView listView;
    public TMPro.TextMeshProUGUI nameTxt;
    public Image banner;
    public Transform fxLocation;
    public ParticleSystem effect;

    public int maxSlots = 3;
    public int minSlots = 2;

    protected override void Start()
    {
      base.Start();

      Game.instance.user.City.name.onChange += OnNameChange;

      Game.instance.user.City.callbackContext.onChanges += OnCityChange;

      this.effect.Stop();

      UpdateUI();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      Game.instance.user.City.name.onChange -= OnNameChange;

      Game.instance.user.City.callbackContext.onChanges -= OnCityChange;
    }

    private void OnCityChange(object sender, EventArgs e)
    {
      UpdateUI();
    }

    private void OnNameChange(object sender, CallbackArg e)
    {
      var fx = Instantiate(this.effect) as ParticleSystem;
      fx.transform.SetParent(this.fxLocation, false);
    }

    private void UpdateUI()
    {
      // Each entry pairs a next-tier improvement with the amount still needed within its tier. A
      // next tier of 500 over a previous 200 with 350 invested gives 300 - 150 = 150; a first tier
      // of 100 with 40 invested gives 60.
      var cityInvestements = new List<KeyValuePair<ImprovementData, long>>();
      foreach (string nextImprovementUid in Game.instance.user.City.nextImprovementsUid)
      {
        var nextImprovement = Game.instance.data.Improvements[nextImprovementUid];
        var previousImprovement = Game.instance.user.City.GetPreviousImprovementData(nextImprovement);
        long imprAmount = previousImprovement == null ? nextImprovement.amount : nextImprovement.amount - previousImprovement.amount;
        long progress = 0;
        if (previousImprovement != null && Game.instance.user.City.investments.ContainInvestment(nextImprovement.family))
        {
          progress = Game.instance.user.City.investments.GetInvestment(nextImprovement.family) - previousImprovement.amount;
          // Families with zero progress in their tier, or with no investment at all, are left out
          // of the ranking.
          if (progress == 0)
            continue;
        }
        else if (Game.instance.user.City.investments.ContainInvestment(nextImprovement.family))
        {
          progress = Game.instance.user.City.investments.GetInvestment(nextImprovement.family);
          if (progress == 0)
            continue;
        }
        else
          continue;

        cityInvestements.Add(new KeyValuePair<ImprovementData, long>(nextImprovement, imprAmount - progress));
      }
      // Ascending, so the improvement closest to completion comes first: 60 before 150 in the
      // example above.
      cityInvestements.Sort((x,y) => x.Value.CompareTo(y.Value));
            
      List<ImprovementData> improvements = new List<ImprovementData>();
      int count = maxSlots;
      if (!string.IsNullOrEmpty(Game.instance.user.City.mayorPick))
      {
        // The mayor's family takes a place first: its next tier, or the result of
        // GetImprovementData when that is null. If both are null, no place is used.
        var nextMayorPickImprovement = Game.instance.user.City.GetNextFamilyImprovementData(Game.instance.user.City.mayorPick);
        if (nextMayorPickImprovement == null)
        {
          nextMayorPickImprovement = Game.instance.user.City.GetImprovementData(Game.instance.user.City.mayorPick);
          if (nextMayorPickImprovement != null)
          {
            improvements.Add(nextMayorPickImprovement);
            --count;
          }
        }
        else
        {
          improvements.Add(nextMayorPickImprovement);
          --count;
        }
      }
      
      foreach (var item in cityInvestements)
      {
        // The mayor's family was placed above, so it is skipped here; the loop stops once count
        // drops to zero.
        if (item.Key.family == Game.instance.user.City.mayorPick)
          continue;

        improvements.Add(item.Key);
        --count;
        if (count == 0)
          break;
      }

      // Rows are reconciled, not rebuilt: items missing from the new list are deleted, and an item
      // is added only when no row of its family exists.
      List<System.Object> toBeDeleted = new List<object>();      
      foreach (var item in this.listView.Items)
      {
        if (!improvements.Contains(item as ImprovementData))
        {
          toBeDeleted.Add(item);
        }
      }
            
      foreach (var item in toBeDeleted)
      {
        this.listView.DeleteItem(item);
      }

      foreach (ImprovementData improvementData in improvements)
      {
        if (!this.listView.HasItem((listObj) =>
        {
          return (listObj as ImprovementData).family == improvementData.family;
        }))
        {
          listView.AddItem(improvementData);
        }
      }

      // fill up to the minimum number of slots
      
      if (listView.ItemCount < minSlots)
      {
        // Current-tier improvements fill the remaining places, skipping families already shown,
        // until minSlots is reached or the list runs out.
        foreach (string current in Game.instance.user.City.currentImprovementsUid)
        {
          var currentData = Game.instance.data.Improvements[current];
          bool found = false;
          foreach (var item in this.listView.Items)
          {
            if ((item as ImprovementData).family == currentData.family)
            {
              found = true;
            }
          }

          if (!found)
          {
            listView.AddItem(Game.instance.data.Improvements[current]);
          }

          if (listView.ItemCount >= minSlots)
            break;
        }
      }            

      // Final order is the mayor's family first, then remaining amount in the tier ascending, then
      // family name to break ties.
      listView.SortItems((a, b) =>
      {
        ImprovementData i1 = a as ImprovementData;
        ImprovementData i2 = b as ImprovementData;
        if (i1.family != Game.instance.user.City.mayorPick && i2.family == Game.instance.user.City.mayorPick)
        {
          return 1;
        }
        if (i1.family == Game.instance.user.City.mayorPick && i2.family != Game.instance.user.City.mayorPick)
        {
          return -1;
        }
        if (i1.family == i2.family)
          return 0;

        var previousImprovement1 = Game.instance.user.City.GetPreviousImprovementData(i1);
        var previousImprovement2 = Game.instance.user.City.GetPreviousImprovementData(i2);
        long imprAmount1 = previousImprovement1 == null ? i1.amount : i1.amount - previousImprovement1.amount;
        long imprAmount2 = previousImprovement2 == null ? i2.amount : i2.amount - previousImprovement2.amount;
        long progress1 = previousImprovement1 != null ? Game.instance.user.City.investments.GetInvestment(i1.family) - previousImprovement1.amount : Game.instance.user.City.investments.GetInvestment(i1.family);
        long progress2 = previousImprovement2 != null ? Game.instance.user.City.investments.GetInvestment(i2.family) - previousImprovement2.amount : Game.instance.user.City.investments.GetInvestment(i2.family);
        int compareValue = ((imprAmount1 - progress1).CompareTo(imprAmount2 - progress2));
        if (compareValue == 0)
        {
          return i1.family.CompareTo(i2.family);
        }
        return compareValue;
      });

      // The name and banner show only when at least one slot exists and the city name is not
      // empty.
      this.nameTxt.text = listView.ItemCount > 0 ? Game.instance.user.City.GetName() : string.Empty;
      this.banner.gameObject.SetActive(listView.ItemCount > 0 && !string.IsNullOrEmpty(this.nameTxt.text));
    }
  }
}
