/*
 * One selectable entry in a trade filter list, for either a level range or an item quality, whose
 * state lives in the TradeFilterData bound as data. Start writes the label once, with index 0
 * meaning show all, and then attaches the button handler. OnUpdateUI keeps the toggle, checkmark,
 * text material and colours in step with isSelected. Level entries outside the user's trade range
 * are drawn dimmed and refuse selection with an error message. Each change of isSelected is
 * reported through onToggle so the parent list can adjust the other entries.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class TradeItemsFilterControl : ObjectControl {
		public enum FilterType
		{
		    Level,
		    Quality
		}

		public delegate void OnWasToggled(TradeFilterData data);

		public TextMeshProUGUI filterText;
		public Image checkmark;
		public ButtonToggleController button;

		public Sprite unselectedButton;
		public Sprite selectedButton;

		public Material defaultMaterial;
		public Material disabledMaterial;

		public Color defaultColor;
		public Color disabledColor;

		public OnWasToggled onToggle;

		public TradeFilterData filterData{
			get{return data as TradeFilterData;}
		}

		/// <summary>
		/// The setter redraws and fires onToggle on every assignment, even when the value is
		/// unchanged; ToggleTo checks for a change first.
		/// </summary>
		public bool isSelected{
			get {return filterData.isSelected;}
			set {
				filterData.isSelected = value;
				UpdateUI();

				if (onToggle != null)
				{
					onToggle(filterData);
				}
			}
		}

		FilterType _filterType {
			get { return filterData.filterType; }
		}

		int _index {
			get { return filterData.index; }
		}
		
		protected override void Start() {
			base.Start();

			button.isToggled = isSelected;

			switch (_filterType) {

			case FilterType.Level:
				if (_index == 0) {
					filterText.text = Game.instance.text.GetText ("show_all");
				} else {
					filterText.text = string.Format ("{0} - {1}", filterData.minRange, filterData.maxRange);

					if (filterData.isUserInTradeRange) {
						button.spriteUp = unselectedButton;
					} else {
						button.image.sprite = selectedButton;
						button.spriteUp = selectedButton;
					}
				}
				break;
			case FilterType.Quality:
				if (_index == 0) {
					filterText.text = Game.instance.text.GetText ("show_all");
				} else {
					// Quality entry n uses the star string at n - 1 and the text key
					// item_quality_(n-1), so entry 2 reads the table's second string and the key
					// item_quality_1.
					string qualitystars = (_index > 0) ? StylesUtils.MATERIAL_NOTIF_ITEM_QUALITIES [_index - 1] : String.Empty;
					string quality = Game.instance.text.GetText (string.Format ("item_quality_{0}", (_index - 1)));
					filterText.text = string.Format ("{0}{1}", qualitystars, quality);
				}
				break;
			}

			button.onToggled += OnSelected;

			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy ();
			button.onToggled -= OnSelected;
		}

		protected override void OnUpdateUI() {
			if(button.isToggled != isSelected) {
				button.isToggled = isSelected;
			}

			checkmark.gameObject.SetActive(isSelected);

			switch (_filterType) {

			case FilterType.Level:
				if (!filterData.isUserInTradeRange) {
					filterText.fontSharedMaterial = disabledMaterial;
					filterText.color = new Color (1f, 1f, 1f, 0.7f);

					button.image.color = disabledColor;
				} else {
					filterText.fontSharedMaterial = defaultMaterial;
					// Unselected text is white at 70% alpha.
					filterText.color = (isSelected) ? Color.white : new Color (1f, 1f, 1f, 0.7f);

					button.image.color = defaultColor;
				}
				break;
			default:
				filterText.fontSharedMaterial = defaultMaterial;
				filterText.color = (isSelected) ? Color.white : new Color (1f, 1f, 1f, 0.7f);

				button.image.color = defaultColor;
				break;
			}
		}

		public void ToggleTo(bool isToggled) {
			
			if (isSelected != isToggled) {
				isSelected = isToggled;
			}

			// An out-of-range level button is forced off after the data change, so it never stays
			// toggled.
			if (button.isToggled && _filterType == FilterType.Level && !filterData.isUserInTradeRange) {
				button.isToggled = false;
			}
		}

		private void OnSelected() {

			if (_filterType == FilterType.Level && !filterData.isUserInTradeRange) {
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("trade_out_of_range"), InfoPanel.MessageType.Error);
				ToggleTo(false);
			} else {
				isSelected = !isSelected;
			}
		}
	}

}
