/*
 * Shows one city in a city-finder list and lets the player ask to join it. Each UI refresh fills
 * in the name, member count and level requirement. It then rebuilds three icon rows from the
 * city's unlocked resource, worker and hero bitmasks, cloning unlockPrefab once per set bit. The
 * join button checks the user's local join cooldown first, then opens a confirm popup. Confirming
 * sends a JoinCity server command and closes the current full-screen window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
  public class CityFinderItemControl : SelectableObjectControl
  {
    public ButtonController joinButton;
    public ButtonController visitButton;
    public TMPro.TextMeshProUGUI cityName;
    public TMPro.TextMeshProUGUI cityMembers;
    public TMPro.TextMeshProUGUI cityLevelReq;
    public RectTransform unlockedWorkersContent;
    public RectTransform unlockedHeroesContent;
    public RectTransform unlockedResourcesContent;
    public CityFinderUnlockedItemControl unlockPrefab;

    public ConfirmPopupControl confirmPrefab;

    /// <summary>
    /// The bound item data cast to City; it is null when the data is some other type, and then
    /// OnUpdateUI draws nothing.
    /// </summary>
    public City city { get { return this.data as City; } }

    protected override void Start()
    {
      base.Start();
      this.joinButton.text = Game.instance.text.GetText("join");
      this.visitButton.text = Game.instance.text.GetText("visit");
      this.visitButton.interactable = false;
      this.joinButton.onClick.AddListener(this.OnJoinCity);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      this.joinButton.onClick.RemoveListener(this.OnJoinCity);
    }

    protected override void OnUpdateUI()
    {
      if (this.city != null)
      {
        this.cityName.text = this.city.GetName();
        this.cityMembers.text = string.Format(Game.instance.text.GetText("city_finder_members"), this.city.pop, this.city.cap);

        // The color tag is argument {0} and the level is {1}, so the localized text decides where
        // the tag sits.
        this.cityLevelReq.text = string.Format(Game.instance.text.GetText("city_finder_level_req"), "<color=green>", this.city.minLevel);

        long cityUnlockedResources = this.city.unlockedResources;

        // Each row is emptied before it is refilled, so repeated refreshes do not pile up icons;
        // the worker and hero rows below clear and rebuild the same way.
        Utils.DestroyChildren(this.unlockedResourcesContent);      
        for (int i = 0; i < StaticData.RESOURCES.Count; i++)
        {
          string asset = StaticData.RESOURCES[i];
          // Entry i is tested against bit i+1, so bit 0 is never read; for example the third
          // resource (i = 2) checks mask 1 << 3 = 8. The shift is done on a long, so bits up to 63
          // are read.
          bool b = (cityUnlockedResources & (1L << (i + 1))) != 0;
          if (b)
          {
            var item = Control.Clone<CityFinderUnlockedItemControl>(this.unlockPrefab);
            item.image.LoadAsync(asset);
            item.image.SetMaterial(null);
            item.SetParent(this.unlockedResourcesContent);
          }
        }
        
        long cityUnlockedWorkers = this.city.unlockedWorkers;

        Utils.DestroyChildren(this.unlockedWorkersContent);
        for (int i = 0; i < StaticData.WORKERS.Count; i++)
        {
          string worker = StaticData.WORKERS[i];
          // Workers use the same i + 1 bit layout as resources, and their icon is the worker name
          // plus _head.
          bool b = (cityUnlockedWorkers & (1L << (i + 1))) != 0;
          if (b)
          {
            var item = Control.Clone<CityFinderUnlockedItemControl>(this.unlockPrefab);
            item.image.LoadAsync(worker + "_head");
            item.image.SetMaterial(null);
            item.SetParent(this.unlockedWorkersContent);
          }
        }

        long cityUnlockedHeroes = this.city.unlockedHeroes;

        Utils.DestroyChildren(this.unlockedHeroesContent);
        for (int i = 0; i < StaticData.CUSTOMERS.Count; i++)
        {
          // Heroes are looked up by the customer id at index i; bit i + 1 of unlockedHeroes
          // decides whether that customer's hdAsset plus _head is shown.
          CustomerData customer = Game.instance.data.FindCustomer(StaticData.CUSTOMERS[i]);

          bool b = (cityUnlockedHeroes & (1L << (i + 1))) != 0;
          if (b)
          {
            var item = Control.Clone<CityFinderUnlockedItemControl>(this.unlockPrefab);
            item.image.LoadAsync(customer.hdAsset + "_head");
            item.image.SetMaterial(null);
            item.SetParent(this.unlockedHeroesContent);
          }
        }
      }
    }

    private void OnJoinCity()
    {
      // canJoinCityLocalAt is cast to DateTime and compared with local time; while it is in the
      // future, the remaining span is shown as an error and no popup opens.
      if ((DateTime)Game.instance.user.canJoinCityLocalAt > System.DateTime.Now)
      {
        Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("warning_join_cooldown"),
              Utils.FormatTimeSpan((DateTime)Game.instance.user.canJoinCityLocalAt - System.DateTime.Now)),
              InfoPanel.MessageType.Error);
        return;
      }

      var popup = Control.Clone<ConfirmPopupControl>(this.confirmPrefab, false);
      // The body text gets a span formatted from constants.cityJoinCooldown minus 60 seconds.
      popup.Init(Game.instance.text.GetText("joining_city_title"),
            string.Format(Game.instance.text.GetText("joining_city_body"),
                Utils.FormatTimeSpan(DateTime.Now.AddSeconds(Game.instance.data.constants.cityJoinCooldown - 60) - DateTime.Now)),
            Game.instance.text.GetText("join"),
            result =>
            {
              if (result == ConfirmPopupControl.DialogResult.Confirm)
              {
                ServerCommand command = new ServerCommand();
                // A fresh ServerCommand with no response handler sends the request, and the window
                // is removed at once without waiting for a reply.
                command.Send("command", "JoinCity", "cityId", city.id);

                WindowManager.instance.RemoveCurrentFullScreenWindow();
              }
            }
         );
      WindowManager.instance.SetPopupWindow(popup);
    }

  }
}
