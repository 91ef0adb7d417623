/*
 * Drives one card in the avatar customization list. The base class's data holds an
 * AvatarCustomization payload that the private properties unwrap. OnUpdateUI uses ownership and
 * selection to pick the card sprites, the gem cost, the owned label and the icon. The icon is
 * either a plain sprite for the item or a tinted family icon when the item carries a material.
 * Clicking toggles selection. The static AvatarControl.onUnselect event clears this card when
 * another item of the same family is chosen. Initialize adds the subscriptions and Shutdown
 * removes them, so the two must stay paired.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
public class AvatarCardControl : CardControl
{
/// <summary>
/// Payload handed to each card. isSelected is kept in step with the base class's selected flag
/// through the isSelected property below.
/// </summary>
public class AvatarCustomization
{
public ShopkeeperCustomizationData cData;
public Material material;
public ShopkeeperPartsContainer.PartColor partColor;
public bool isSelected = false;

public AvatarCustomization(ShopkeeperCustomizationData cData, Material material, ShopkeeperPartsContainer.PartColor partColor, bool isSelected)
{
this.cData = cData;
this.material = material;
this.partColor = partColor;
this.isSelected = isSelected;
}
}

public TextMeshProUGUI notificationText;
public Image equipedIcon;
public ImageLoader customizationImage;
public Image cardPanelBackground;
public RectTransform gemCostPanel;
public TextMeshProUGUI gemCostText;
public TextMeshProUGUI ownedText;

public Sprite cardUpNormal;
public Sprite cardDownNormal;
private SpriteState ssCardUpNormal;
private SpriteState ssCardDownNormal;

public Sprite cardUpOwned;
public Sprite cardDownOwned;
private SpriteState ssCardUpOwned;
private SpriteState ssCardDownOwned;

protected override void Awake()
{
base.Awake();

// Both resting states use the down sprite as their pressed sprite. Only the resting image differs,
// and OnUpdateUI sets it separately on selectionButton.image.
ssCardUpNormal = new SpriteState() { pressedSprite = cardDownNormal };
ssCardDownNormal = new SpriteState() { pressedSprite = cardDownNormal };

ssCardUpOwned = new SpriteState() { pressedSprite = cardDownOwned };
ssCardDownOwned = new SpriteState() { pressedSprite = cardDownOwned };
}

/// <summary>
/// These accessors assume data is an AvatarCustomization. While data is null they return null or
/// false instead of casting.
/// </summary>
private ShopkeeperCustomizationData cData { get { return data != null ? (data as AvatarCustomization).cData : null; } }
/// <summary>
/// Reads true if either the payload flag or the base selected flag is set. The setter writes both
/// so they cannot drift apart, and it does nothing while data is null.
/// </summary>
private bool isSelected { get { return data != null ? ((data as AvatarCustomization).isSelected || selected) : false; } set { if (data != null) { (data as AvatarCustomization).isSelected = value; selected = value; } } }
private Material material { get { return data != null ? (data as AvatarCustomization).material : null; } }

protected override void Initialize()
{
base.Initialize();

selectionButton.onClick.AddListener(OnSelection);
// The event is static, so Shutdown must remove this handler or the card keeps reacting after it is
// shut down.
AvatarControl.onUnselect += OnUnselect;
}
protected override void Shutdown()
{
base.Shutdown();

selectionButton.onClick.RemoveListener(OnSelection);
AvatarControl.onUnselect -= OnUnselect;
}

protected override void OnUpdateUI()
{
if (cData != null)
{
// A cost of 0 marks a starting item that counts as owned without the unlock check.
bool isInitialItem = (cData.cost == 0);
bool isOwned = (isInitialItem || Game.instance.user.Shopkeeper.IsCustomizationUnlocked(cData));

// Chooses one of four states. For example, owned and selected gives ssCardDownOwned with
// cardDownOwned, and not owned and not selected gives ssCardUpNormal with cardUpNormal.
selectionButton.spriteState = (isOwned ? (isSelected ? ssCardDownOwned : ssCardUpOwned) : (isSelected ? ssCardDownNormal : ssCardUpNormal));
selectionButton.image.sprite = (isOwned ? (isSelected ? cardDownOwned : cardUpOwned) : (isSelected ? cardDownNormal : cardUpNormal));

gemCostPanel.gameObject.SetActive(!isOwned);
if (!isOwned)
{
gemCostText.text = Utils.FormatNumber(cData.cost, ',');
}
ownedText.text = isOwned ? Game.instance.text.GetText("customization_owned", isHighlightOnLight: true) : string.Empty;

// The equipped icon appears only on a selected paid item that is not yet unlocked.
equipedIcon.gameObject.SetActive(isSelected && cData.cost > 0 && !Game.instance.user.Shopkeeper.IsCustomizationUnlocked(cData));

// Without a material, the icon name comes from the uid. If hasIcon is "x", "_icon" is appended, so
// "hat1" becomes "hat1_icon". For a female shopkeeper the code tries "hat1_f_icon" and keeps it
// only if that sprite asset exists; otherwise it stays on "hat1_icon".
if (material == null)
{
customizationImage.SetColor(Color.white);
customizationImage.SetMaterial(null);
string icon = cData.uid;
if(cData.hasIcon == "x")
{
icon = string.Format("{0}_icon",icon);
}

// check and load special icon for female avatar
if ((string)Game.instance.currentShopUser.Shopkeeper.gender == "f")
{
string female_icon = cData.uid + "_f";
if(cData.hasIcon == "x")
{
female_icon = string.Format("{0}_icon",female_icon);
}
if(LoadingManager.instance.AssetExist(female_icon, typeof(Sprite)))
icon = female_icon;
}
customizationImage.LoadAsync(icon);
}
else
{
// With a material, the image is tinted with the material colour and a fixed icon is loaded per
// colour family. A family not listed in the switch loads no new icon.
customizationImage.SetColor(material.color);

switch (cData.family)
{
case "color_skin":
customizationImage.LoadAsync("icon_skin_color");
break;
case "color_hair":
customizationImage.LoadAsync("icon_hair_color");
break;
case "color_shirt":
customizationImage.LoadAsync("icon_shirt");
break;
case "color_pants":
customizationImage.LoadAsync("icon_pants");
break;
case "color_eyes":
customizationImage.LoadAsync("icon_eye_color");
break;
}

customizationImage.SetMaterial(material);
}
}
}

private void OnSelection()
{
if (isSelected)
{
// A colour family cannot be deselected by clicking it again. For any other family, onUnequip fires
// before the flag clears.
if (data == null || cData.family.Contains("color"))
return;
Utils.Fire(AvatarControl.onUnequip, cData);
isSelected = false;
}
else
isSelected = true;
}
private void OnUnselect(ShopkeeperCustomizationData data)
{
if (data == null)
return;

// Only a different uid in the same family clears this card, which keeps at most one selected card
// per family.
if (isSelected && cData.family == data.family && cData.uid != data.uid)
isSelected = false;
}
}
}
