/*
 * Lists the user's city invitations and keeps the list in step with them. UpdateUI runs at start
 * and on every change or child change of the invitations collection. It deletes rows whose
 * invitation string is gone, appends a row for each new string, and shows placeholder text when
 * there are none.
 */
using UnityEngine;

namespace Bellanor
{
  public class CityInvitesControl : Control
  {
    public TMPro.TextMeshProUGUI topTitle;
    public ButtonController exitButton;
    public TMPro.TextMeshProUGUI noInvitesText;
    public ListView listView;

    protected override void Start()
    {
      base.Start();

      this.exitButton.onClick.AddListener(this.OnExit);

      topTitle.text = Game.instance.text.GetText("city_invites");

      UpdateUI();

      Game.instance.user.invitations.onChange += OnMemberChange;
      Game.instance.user.invitations.onChildChange += OnMemberChange;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      this.exitButton.onClick.RemoveListener(this.OnExit);
      Game.instance.user.invitations.onChange -= OnMemberChange;
      Game.instance.user.invitations.onChildChange -= OnMemberChange;
    }

    private void OnMemberChange(object sender, CallbackArg e)
    {
      this.UpdateUI();
    }

    private void UpdateUI()
    {
      var toBeDeleted = new System.Collections.Generic.List<CityInviteControl.Info>();
      foreach (CityInviteControl.Info item in this.listView.Items)
      {
        if (!Game.instance.user.invitations.Contains(item.invitation))
        {
          toBeDeleted.Add(item);
        }
      }

      foreach (var item in toBeDeleted)
      {
        this.listView.DeleteItem(item);
      }

      // New rows are numbered from the current row count, and existing rows keep their indices;
      // with three rows of which one was just deleted, the next new invitation gets index 2.
      int idx = listView.ItemCount;
      foreach (string invite in Game.instance.user.invitations)
      {
        // Rows are matched by invitation string, so equal strings share one row.
        if (!this.listView.HasItem(x => invite == ((CityInviteControl.Info)x).invitation))
        {
          this.listView.AddItem(new CityInviteControl.Info(idx, invite));
          idx++;
        }
      }

      noInvitesText.text = Game.instance.user.invitations.Count == 0 ? Game.instance.text.GetText("no_invites") : string.Empty;
    }

    private void OnExit()
    {
      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }
  }
}
