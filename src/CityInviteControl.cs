/*
 * Shows one pending city invitation as a list row with accept and refuse buttons. The row data is
 * an Info that pairs a display index with the raw invitation string. That string is split on ':'
 * into a city id, a value passed to City.GetName and a score. Accept checks the join cooldown and
 * asks for confirmation; refuse sends at once. Both go through one shared ServerCommand, and the
 * reply removes the invitation from the user's list, which lets the owning list drop this row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Bellanor
{
  public class CityInviteControl : SelectableObjectControl
  {
    public struct Info
    {
      public int index;
      public string invitation;
      public Info(int index, string invitation)
      {
        this.index = index;
        this.invitation = invitation;
      }
    }
    public Material materialEven;
    public Material materialOdd;
    public Image background;
    public TMPro.TextMeshProUGUI cityName;
    public ButtonController acceptButton;
    public ButtonController refuseButton;

    public ConfirmPopupControl confirmPrefab;

    private string invitation { get { return ((CityInviteControl.Info)this.data).invitation; } }
    private int index { get { return ((CityInviteControl.Info)this.data).index; } }
    /// <summary>
    /// Shared by accept and refuse; its isInCall flag blocks a second request while one is pending.
    /// </summary>
    ServerCommand _command = new ServerCommand();

    protected override void Start()
    {
      base.Start();
      this.acceptButton.text = Game.instance.text.GetText("accept");
      this.refuseButton.text = Game.instance.text.GetText("refuse");
      this.acceptButton.onClick.AddListener(this.OnAccept);
      this.refuseButton.onClick.AddListener(this.OnRefuse);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      this.acceptButton.onClick.RemoveListener(this.OnAccept);
      this.refuseButton.onClick.RemoveListener(this.OnRefuse);
    }

    protected override void OnUpdateUI()
    {
      // Tokens are read by position: 1 here, 0 and 2 when accepting, 2 when refusing.
      string[] tokens = invitation.Split(':');
      cityName.text = City.GetName(tokens[1]);
      // Even indices get materialEven and odd ones materialOdd; index 3, for example, gets
      // materialOdd.
      this.background.material = (index % 2 == 0) ? this.materialEven : this.materialOdd;
    }

    private void OnAccept()
    {
      if ((DateTime)Game.instance.user.canJoinCityLocalAt > System.DateTime.Now)
      {
        Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("warning_join_cooldown"),
              Utils.FormatTimeSpan((DateTime)Game.instance.user.canJoinCityLocalAt - System.DateTime.Now)),
              InfoPanel.MessageType.Error);
        return;
      }

      if (_command.isInCall)
        return;

      var popup = Control.Clone<ConfirmPopupControl>(this.confirmPrefab, false);
      popup.Init(Game.instance.text.GetText("joining_city_title"),
            string.Format(Game.instance.text.GetText("joining_city_body"),
                Utils.FormatTimeSpan(DateTime.Now.AddSeconds(Game.instance.data.constants.cityJoinCooldown - 60) - DateTime.Now)),
            Game.instance.text.GetText("join"),
            result =>
            {
              if (result == ConfirmPopupControl.DialogResult.Confirm)
              {
                // Both buttons stay disabled until OnServerResponse turns them back on.
                this.acceptButton.interactable = false;
                this.refuseButton.interactable = false;

                string[] tokens = invitation.Split(':');

                Analytics.LogEvent("Social:Invite:Accepted");

                // The window closes once the reply has dropped this invitation: closing it now
                // would destroy this row before its reply handler runs.
                _command.onServerResponseEvent += OnServerResponse;
                _command.onServerResponseEvent += OnAccepted;
                _command.Send("command", "AcceptCityInvite", "cityId", tokens[0], "score", tokens[2]);
              }
            }
         );
      WindowManager.instance.SetPopupWindow(popup);
    }

    /// <summary>
    /// Refusing skips the cooldown check and the confirm popup, and subscribes only
    /// OnServerResponse, so the window stays open.
    /// </summary>
    private void OnRefuse()
    {
      if (_command.isInCall)
        return;

      this.acceptButton.interactable = false;
      this.refuseButton.interactable = false;

      string[] tokens = invitation.Split(':');

      Analytics.LogEvent("Social:Invite:Refused");

      _command.onServerResponseEvent += OnServerResponse;
      _command.Send("command", "RefuseInvitation", "score", tokens[2]);
    }

    /// <summary>
    /// Runs on any reply and unsubscribes itself; removing the invitation fires the invitations
    /// list's change events. Handlers run in subscription order, so on accept this runs before
    /// OnAccepted.
    /// </summary>
    private void OnServerResponse()
    {
      this.acceptButton.interactable = true;
      this.refuseButton.interactable = true;
      _command.onServerResponseEvent -= OnServerResponse;
      Game.instance.user.invitations.Remove(invitation);
    }

    /// <summary>
    /// Subscribed only for accept; it unsubscribes itself before closing the full-screen window.
    /// </summary>
    private void OnAccepted()
    {
      _command.onServerResponseEvent -= OnAccepted;
      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }
  }
}
