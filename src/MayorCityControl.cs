/*
 * Lets the mayor set the city's minimum player level, with a private toggle that stands for a
 * level of 0. A change from either control updates the city's minLevel locally and sends
 * SetCityMinLevel. It also locks the controls until the reply arrives. Changes to minLevel from
 * elsewhere are mirrored back into the input and the toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
  public class MayorCityControl : Control
  {

    public TMPro.TextMeshProUGUI topTitle;
    public ButtonController exitButton;
    public TMPro.TextMeshProUGUI privateText;
    public ButtonToggleController privateButton;
    public TMPro.TextMeshProUGUI minPlayerLevelText;
    public InputField minPlayerLevelInput;
    ServerCommand _command = new ServerCommand();

    /// <summary>
    /// Parses the input text as a long, and any parse failure, such as empty or non-numeric text,
    /// yields 0. Setting it writes the number back as text.
    /// </summary>
    long minLevel
    {
      get
      {
        try
        {
          return System.Convert.ToInt64(this.minPlayerLevelInput.text);
        }
        catch
        {
          return 0;
        }
      }
      set
      {
        this.minPlayerLevelInput.text = value.ToString();
      }
    }

    protected override void Start()
    {
      base.Start();

      Game.instance.user.City.minLevel.onChange += OnMinLevelChange;

      this.privateText.text = Game.instance.text.GetText("private");
      this.minPlayerLevelText.text = Game.instance.text.GetText("min_player_level");

      this.topTitle.text = Game.instance.user.City.GetName();
      
      // Called with null arguments to fill the controls once from the current minLevel before the
      // listeners are attached.
      OnMinLevelChange(null, null);

      this.privateButton.onToggled += OnPrivate;
      this.minPlayerLevelInput.onEndEdit.AddListener(OnMinLevelEnd);
      this.minPlayerLevelInput.onValueChange.AddListener(OnMinLevel);
      this.exitButton.onClick.AddListener(OnExit);
    }    

    protected override void OnDestroy()
    {
      base.OnDestroy();

      Game.instance.user.City.minLevel.onChange -= OnMinLevelChange;

      this.privateButton.onToggled -= OnPrivate;
      this.minPlayerLevelInput.onEndEdit.RemoveListener(OnMinLevelEnd);
      this.minPlayerLevelInput.onValueChange.RemoveListener(OnMinLevel);
      this.exitButton.onClick.RemoveListener(OnExit);
    }

    private void OnMinLevelChange(object sender, CallbackArg e)
    {
      this.minPlayerLevelInput.text = Game.instance.user.City.minLevel.ToString();
      // A level of 0 shows as private on, and the level input is locked while private is on.
      this.privateButton.isToggled = Game.instance.user.City.minLevel == 0;
      this.privateButton.text = this.privateButton.isToggled ? Game.instance.text.GetText("on") : Game.instance.text.GetText("off");
      this.minPlayerLevelInput.interactable = !this.privateButton.isToggled;
    }

    private void OnPrivate()
    {
      if (this.privateButton.isToggled)
      {
        this.privateButton.text = Game.instance.text.GetText("on");
        this.privateButton.interactable = false;
        this.minPlayerLevelInput.interactable = false;

        _command.onServerResponseEvent += OnServerResponse;
        // Turning private on sends a level of 0 and applies it locally without waiting for the
        // reply.
        _command.Send("command", "SetCityMinLevel", "minLevel", 0);
        Game.instance.user.City.minLevel.Set(0);
      }
      else
      {
        // Turning private off only unlocks the input; nothing is sent until an edited level
        // differs from the city's current one.
        this.minPlayerLevelInput.interactable = !this.privateButton.isToggled;
        this.privateButton.text = Game.instance.text.GetText("off");
      }
    }

    private void OnMinLevel(string value)
    {
      // Clamps as the player types: 55 becomes 40 and -3 becomes 0, while unparsable text reads as
      // 0 and is left as typed.
      if (minLevel > 40)
      {
        minLevel = 40;
      }
      else if (minLevel < 0)
      {
        minLevel = 0;
      }
      
    }

    private void OnMinLevelEnd(string value)
    {
      // Only a value that differs from the city's current level is sent, so ending an edit without
      // a change leaves the controls unlocked.
      if (Game.instance.user.City.minLevel != minLevel)
      {
        privateButton.interactable = false;
        this.minPlayerLevelInput.interactable = false;

        _command.onServerResponseEvent += OnServerResponse;
        _command.Send("command", "SetCityMinLevel", "minLevel", minLevel);
        Game.instance.user.City.minLevel.Set(minLevel);
      }
    }

    private void OnServerResponse()
    {
      _command.onServerResponseEvent -= OnServerResponse;
      // Unity's overloaded null comparison also catches destroyed controls, so a reply that
      // arrives after the window closed does not touch them.
      if (this.privateButton != null && this.minPlayerLevelInput != null)
      {
        this.privateButton.interactable = true;
        this.minPlayerLevelInput.interactable = !this.privateButton.isToggled;
      }
    }

    private void OnExit()
    {
      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }
  }
}
