/*
 * Fills the list view with customization cards for the tab named by avatarControl's current
 * filter, sorted by cost. The list view's selection is forwarded through onAvatarCardSelected.
 * avatarControl must be set before RefreshItems runs, because both the filter and the equipped
 * lookup read from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
public class AvatarCardsControl : Control
{
public ListView listView;

public Action<object> onAvatarCardSelected;

/// <summary>
/// Families in groupColor are colour choices that carry a material. groupAll maps every family to
/// its tab name, and some tabs share families: tattoo and face both go to "face", and cape and
/// wings both go to "back".
/// </summary>
private Dictionary<string, string> groupColor = new Dictionary<string, string>
{
{ "color_skin", "skin" },
{ "color_hair", "hair" },
{ "color_eyes", "eye" },
{ "color_shirt", "top" },
{ "color_pants", "bottom" }
};
private Dictionary<string, string> groupAll = new Dictionary<string, string>
{
{ "color_skin", "skin" },
{ "color_hair", "hair" },
{ "color_eyes", "eye" },
{ "color_shirt", "top" },
{ "color_pants", "bottom" },
{ "hat", "head" },
{ "face", "face" },
{ "tattoo", "face" },
{ "cape", "back" },
{ "wings", "back" },
{ "leftArm", "hand" }
};

public AvatarControl avatarControl { get; set; }
private string currentFilter { get { return avatarControl.filters.currentFilter; } }

protected override void Start()
{
base.Start();
listView.onObjectSelected += OnSelectedObjectChange;
}

protected override void OnDestroy()
{
base.OnDestroy();

listView.onObjectSelected -= OnSelectedObjectChange;
}

void OnSelectedObjectChange()
{
Utils.Fire(onAvatarCardSelected, listView.SelectedObject);
}

public void RefreshItems()
{
listView.DeleteAll();

List<AvatarCardControl.AvatarCustomization> items = new List<AvatarCardControl.AvatarCustomization>();
foreach (ShopkeeperCustomizationData cData in Game.instance.data.shopkeeperCustomizationsData.Values)
{
// A locked item is hidden while the user's level is below its level. Unlocked items show at any
// level.
if (!Game.instance.user.Shopkeeper.IsCustomizationUnlocked(cData) && Game.instance.user.Level < cData.level)
continue;

// The gender value "x" means the item fits any gender. Any other value must match the shopkeeper's
// gender.
if (cData.gender != "x")
{
if ((string)Game.instance.user.Shopkeeper.gender != cData.gender)
continue;
}

// tab filter
if (groupAll[cData.family] != currentFilter)
continue;

// An item counts as equipped when avatarControl.equiped holds the same uid for its family.
bool isEquiped = (avatarControl.equiped.ContainsKey(cData.family) && avatarControl.equiped[cData.family].uid == cData.uid);

if (groupColor.ContainsKey(cData.family))
{
ShopkeeperPartsContainer.PartColor partColor = ShopkeeperPartsContainer.PartColor.Invalid;
// IMPORTANT: if you decide to support avatar customization for elves
// you'll need to update color filters on the elves category in Shop section...
switch (groupAll[cData.family])
{
case "skin"   : partColor = ShopkeeperPartsContainer.PartColor.Skin; break;
case "hair"   : partColor = ShopkeeperPartsContainer.PartColor.Hair; break;
case "top"    : partColor = ShopkeeperPartsContainer.PartColor.Shirt; break;
case "bottom" : partColor = ShopkeeperPartsContainer.PartColor.Pants; break;
case "eye"    : partColor = ShopkeeperPartsContainer.PartColor.Eyes; break;
}
// The material is looked up by part colour and then by uid, so each colour uid must be present in
// ShopkeeperPartsContainer.PartsColors.
items.Add(new AvatarCardControl.AvatarCustomization(cData, ShopkeeperPartsContainer.PartsColors[partColor][cData.uid].material, partColor, isEquiped));
}
else
{
items.Add(new AvatarCardControl.AvatarCustomization(cData, null, ShopkeeperPartsContainer.PartColor.Invalid, isEquiped));
}
}
// Sorts by ascending cost. List.Sort is not stable, so items with equal cost can come out in any
// order.
items.Sort((x, y) => x.cData.cost.CompareTo(y.cData.cost));
foreach (AvatarCardControl.AvatarCustomization data in items)
listView.AddItem(data);
}
}
}
