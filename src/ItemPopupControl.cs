/*
 * Shows a single item in a popup with an OK button and optionally runs a callback when it goes
 * away. Init clones an ItemControl under itemContent, assigns the quality and then the item data,
 * and stores the callback. OK fires the callback, clears it and removes the popup. OnDestroy fires
 * whatever callback is still stored, so the popup also reports when it is destroyed without OK.
 */
namespace Bellanor
{
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ItemPopupControl : Control 
{
	public TMPro.TextMeshPro topTitle;
	public RectTransform itemContent;
	public ItemControl itemPrefab;
	public TMPro.TextMeshProUGUI bonus;
	public TMPro.TextMeshProUGUI description;
	public ImageLoader bonusImage;
	public LayoutElement bonusImageLayout;
	public ButtonController okButton;

	public Material[] qualityMaterials;

	private Action _callback;

	protected override void Start()
	{
		base.Start();
		
		// init with game data
		okButton.text = Game.instance.text.GetText("ok").ToUpper();
		
		
		// assign event listeners
		okButton.onClick.AddListener(OnExit);
	}

	/// <summary>
	/// Quality goes through Convert.ToInt32, which throws OverflowException for values outside the
	/// int range. The default of 0 is written to the item as it is.
	/// </summary>
	public void Init(object data, long forcedQuality = 0, Action callback = null)
	{
		var bonusItem = Clone<ItemControl>(itemPrefab, true);
		bonusItem.SetParent(itemContent);
		// fix quality if present
		bonusItem.quality = Convert.ToInt32(forcedQuality);
		bonusItem.data = data;
		
		_callback = callback;
	}
	
	protected override void OnDestroy() 
	{
		base.OnDestroy();
		okButton.onClick.RemoveListener(OnExit);
		
		Utils.Fire(_callback);
	}

	private void OnExit()
	{
		// trigger action
		Utils.Fire(_callback);
		// Clearing the callback means the Utils.Fire in OnDestroy receives null rather than the
		// callback that already ran.
		_callback = null;
		
		WindowManager.instance.RemovePopupWindow();

	}


}
}
