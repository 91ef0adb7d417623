/*
 * Shows a city's PvE event panel: a character head with dialog, the next or best tier reward with
 * what still locks it, and the member who gathered the most loot, shown with their shopkeeper
 * figure. OnUpdateUI runs the dialog, reward and MVP steps in turn. The panel also refreshes
 * whenever the city's PvE item count raises its change event. The shopkeeper figure is spawned
 * under mvpRoot and reused while the gender matches, and a coroutine removes its particle systems
 * once the figure reports it is initialised.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class PveOverviewControl : ObjectControl
	{
		/// <summary>
		/// Null when data holds something other than a PveInfo; the update steps read it without a
		/// check, so data must be a PveInfo.
		/// </summary>
		PveInfo pInfo => data as PveInfo;
		City city => Game.instance.user.City;

		public ImageLoader pveHead;
		public TMPro.TextMeshProUGUI pveHeadDialog;

		public ItemControl itemPrefab;
		ItemControl pveRewardControl;
		public RectTransform pveRewardContent;
		public ImageLoader pveRewardImage;
		public TMPro.TextMeshProUGUI nextRewardTitle;
		public TMPro.TextMeshProUGUI nextRewardName;

		public RectTransform nextRewardItemsContent;
		public TMPro.TextMeshProUGUI nextRewardItemRequired;
		public TMPro.TextMeshProUGUI nextRewardItemRequiredLeft;
		public ImageLoader nextRewardLootImage;

		public RectTransform lockedRewardContent;
		public ImageLoader lockedShield;
		public TMPro.TextMeshProUGUI lockedLevel;
		public TMPro.TextMeshProUGUI lockedText;

		public Transform mvpRoot;
		public TMPro.TextMeshProUGUI mvpTitle;
		public TextMeshProControl mvpName;
		public Image mvpCrown;
		public TMPro.TextMeshProUGUI mvpItems;
		public ImageLoader mvpLootImage;

		protected override void Start()
		{
			base.Start();
			// Paired with the removal in OnDestroy so a destroyed panel stops receiving city PvE
			// changes.
			city.pveItem.onChange += OnCityPveChange;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// A figure left under mvpRoot from an earlier showing has its particle removal run
			// again; setting isInit first lets the coroutine skip its wait loop.
			if (this.mvpRoot.childCount != 0)
			{
				ShopkeeperPartsContainer shopKeeper = mvpRoot.GetComponentInChildren<ShopkeeperPartsContainer>();
				if (shopKeeper != null)
				{
					shopKeeper.isInit = true;
					StartCoroutine(DisableParticlesInShopkeeper(shopKeeper));
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			city.pveItem.onChange -= OnCityPveChange;
		}

		void OnCityPveChange(object sender, CallbackArg arg)
		{
			UpdateUI();
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				UpdateDialog();
				UpdateReward();
				UpdateMvp();
			}
		}

		void UpdateDialog()
		{
			pveHead.LoadAsync(pInfo.pveData.bulkIcon + "_head");
			pveHeadDialog.text = Game.instance.text.GetText(pInfo.pveData.uid + "_pve_dialog");
		}

		void UpdateReward()
		{
			int currentTier = System.Convert.ToInt32(pInfo.currentTier);
			bool isCompleted = pInfo.isCompleted;
			bool isTierUnlocked = pInfo.IsTierUnlocked(currentTier);

			// The reward item control is cloned on the first refresh only and reused afterwards;
			// each reward type then shows either it or pveRewardImage.
			if (pveRewardControl == null)
			{
				pveRewardControl = Control.Clone(itemPrefab);
				pveRewardControl.SetParent(pveRewardContent);
			}

			nextRewardTitle.text = Game.instance.text.GetText(isCompleted ? "pve_best_reward" : "pve_next_reward");

			PveRewardData rData = null;
			long cap = 0L;
			// While the event is unfinished, or at tier 0 or 1, the current tier's reward and
			// level cap are used; once completed at a higher tier, the previous tier's are shown
			// under the best-reward title. For example, completing at tier 3 shows rewards[2] and
			// GetLevelCap(2).
			if (!isCompleted || currentTier <= 1)
			{
				rData = pInfo.pveData.rewards[currentTier];
				cap = pInfo.GetLevelCap(currentTier);
			}
			else
			{
				rData = pInfo.pveData.rewards[currentTier - 1];
				cap = pInfo.GetLevelCap(currentTier - 1);
			}

			// default
			this.nextRewardName.gameObject.SetActive(true);
			switch (rData.type)
			{
				case PveRewardData.Type.Gems:
				case PveRewardData.Type.Gold:
				case PveRewardData.Type.Item:
				case PveRewardData.Type.Charm:
				case PveRewardData.Type.BPF:
				{
					UpdateNextReward(rData);
					break;
				}

				case PveRewardData.Type.Recipe:
				{
					InventoryItem sInvItem = Game.instance.user.FindInventoryItemByUid(rData.uid);
					// A recipe counts as already owned when the player's inventory item can be
					// crafted and its unlock time plus seven days is earlier than now; the
					// alternate reward is then shown instead. A recipe unlocked ten days ago shows
					// rData.alt, while one unlocked three days ago still shows the recipe.
					bool checkUnlockedWeapon = sInvItem != null && sInvItem.CanCraft && Utils.FromUnixTime((long)sInvItem.UnlockDate).ToLocalTime().AddDays(7d) < System.DateTime.Now;
					if (!checkUnlockedWeapon)
					{
						UpdateNextReward(rData);
					}
					else
					{
						UpdateNextReward(rData.alt);
					}
					break;
				}
			}

			// Both detail panels are hidden first so that at most one of the branches below turns
			// one on; a completed, unlocked event shows neither.
			nextRewardItemsContent.gameObject.SetActive(false);
			lockedRewardContent.gameObject.SetActive(false);

			// The checks run in priority order: player level first, then the tier unlock, then the
			// remaining item count, and only the first that applies is shown.
			if (Game.instance.user.Level < cap)
			{
				// needs to reach level <lvl>
				nextRewardName.gameObject.SetActive(false);
				lockedRewardContent.gameObject.SetActive(true);

				lockedShield.LoadAsync("level_player_empty");
				lockedLevel.text = Utils.FormatNumber(cap);
				lockedText.text = Game.instance.text.GetText("pve_locked_level");
			}

			else if (!isTierUnlocked && currentTier < pInfo.LAST_TIER)
			{
				// You need to have <building-name> at the level.
				nextRewardName.gameObject.SetActive(false);
				lockedRewardContent.gameObject.SetActive(true);

				lockedShield.LoadAsync("level_building_empty");
				ImprovementUnlockData uData = Game.instance.data.GetPveUnlock(currentTier);
				lockedLevel.text = Utils.FormatNumber(uData.unlockedAt);
				lockedText.text = Game.instance.text.GetText("pve_locked_invest");
			}

			else if (!isCompleted)
			{
				nextRewardItemsContent.gameObject.SetActive(true);
				// Items still needed is the tier's item cap minus the city's gathered total; a cap
				// of 500 with 320 gathered shows 180.
				nextRewardItemRequired.text = Utils.FormatNumber(pInfo.currentItemCap - pInfo.city.pveItem);
				nextRewardItemRequiredLeft.text = Game.instance.text.GetText("left");
				nextRewardLootImage.LoadAsync("icon_" + pInfo.pveData.loot);
			}

		}

		void UpdateNextReward(PveRewardData rData)
		{
			// Gold, gems, fragments and charms show the plain image and hide the item control;
			// Item and Recipe do the reverse, so each case sets both visibilities.
			switch (rData.type)
			{
				case PveRewardData.Type.Gold:
				{
					pveRewardControl.gameObject.SetActive(false);
					pveRewardImage.gameObject.SetActive(true);
					pveRewardImage.LoadAsync("icon_coin");
					nextRewardName.text = string.Format("{0} x{1}", Utils.FormatTitle(Game.instance.text.GetText("gold"), false), rData.quantity);
					break;
				}

				case PveRewardData.Type.Gems:
				{
					pveRewardControl.gameObject.SetActive(false);
					pveRewardImage.gameObject.SetActive(true);
					pveRewardImage.LoadAsync("icon_gem");
					nextRewardName.text = string.Format("{0} x{1}", Utils.FormatTitle(Game.instance.text.GetText("gems_iap"), false), rData.quantity);
					break;
				}

				case PveRewardData.Type.Item:
				{
					pveRewardControl.gameObject.SetActive(true);
					pveRewardImage.gameObject.SetActive(false);
					pveRewardControl.quality = System.Convert.ToInt32(rData.quality);
					pveRewardControl.isBlueprint = false;
					ItemData sItem = Game.instance.data.FindItem(rData.uid);
					pveRewardControl.data = Game.instance.data.FindItem(rData.uid);
					// The quality prefix, with its trailing space, appears only for quality above
					// zero; quality 2 and quantity 3 give the quality-2 text, the item name and
					// x3.
					string iQuality = rData.quality > 0L ? Game.instance.data.GetText("item_quality_" + rData.quality) + " " : string.Empty;
					nextRewardName.text = string.Format("{0}{1} x{2}", Utils.FormatTitle(iQuality, false), Utils.FormatTitle(sItem.name, false), rData.quantity);
					break;
				}

				case PveRewardData.Type.Recipe:
				{
					pveRewardControl.gameObject.SetActive(true);
					pveRewardImage.gameObject.SetActive(false);
					// This flag is set here and cleared for Item rewards, so a reused control
					// matches the current reward type.
					pveRewardControl.isBlueprint = true;
					ItemData sItem = Game.instance.data.FindItem(rData.uid);
					pveRewardControl.data = sItem;
					nextRewardName.text = string.Format("{0} {1}", Game.instance.text.GetText("pve_blueprint_name"), Utils.FormatTitle(sItem.name, false));
					break;
				}

				case PveRewardData.Type.BPF:
				{
					pveRewardControl.gameObject.SetActive(false);
					pveRewardImage.gameObject.SetActive(true);
					pveRewardImage.LoadAsync("fragment.$ns");
					nextRewardName.text = string.Format("{0} {1}", Game.instance.text.GetText("roulette_bpf"), rData.quantity);
					break;
				}

				case PveRewardData.Type.Charm:
				{
					pveRewardControl.gameObject.SetActive(false);
					pveRewardImage.gameObject.SetActive(true);
					pveRewardImage.LoadAsync(rData.uid);
					nextRewardName.text = string.Format("{0} {1}", Game.instance.text.GetText("charms"), rData.quantity);
					break;
				}
			}
		}

		void UpdateMvp()
		{
			mvpTitle.text = Game.instance.text.GetText("pve_mvp");
			// The MVP is the PvE member with the most items gathered; ties keep list order because
			// the LINQ ordering is stable, and an empty list gives null.
			CityPveMember maxMember = Game.instance.user.City.pveMembers.OrderByDescending(x => x.itemsGathered.value).FirstOrDefault();

			// The MVP must also be a current city member; if either lookup finds nothing, the
			// panel falls back to the local user with zero items.
			CityMember cm = maxMember != null ? Game.instance.user.City.members.SingleOrDefault(x => x.id == maxMember.id) : null;

			if (maxMember != null && cm != null)
			{
				this.mvpCrown.gameObject.SetActive(Game.instance.user.City.mayorId == cm.id);
				mvpName.text = cm.name;
				mvpName.SetMaterial(cm.playername == Game.instance.user.PlayerName.value ? "player" : "user");
				mvpItems.text = Utils.FormatNumber((long)maxMember.itemsGathered);
			}
			else
			{
				this.mvpCrown.gameObject.SetActive(Game.instance.user.City.mayorId == Game.instance.user.Id);
				mvpName.text = Game.instance.user.Name;
				mvpName.SetMaterial("player");
				mvpItems.text = Utils.FormatNumber(0d);
			}

			mvpLootImage.LoadAsync("icon_" + pInfo.pveData.loot);

			// The figure follows the MVP's shopkeeper, or the local user's when no city member was
			// found.
			Shopkeeper sk = cm != null ? cm.currentShopkeeper : Game.instance.user.Shopkeeper;
			if (mvpRoot.childCount == 0)
			{
				SpawnShopkeeper(sk);
			}
			else
			{
				Spine.Unity.SkeletonAnimation shopkeeper = mvpRoot.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
				if (shopkeeper != null)
				{
					ShopkeeperPartsContainer container = shopkeeper.GetComponent<ShopkeeperPartsContainer>();
					// A figure is rebuilt only when the gender differs, because SpawnShopkeeper
					// picks the prefab by gender; otherwise its parts are swapped in place on the
					// existing object.
					if (container.shopKeeper != null && container.shopKeeper.gender != sk.gender)
					{
						SpawnShopkeeper(sk);
					}
					else
					{
						container.shopKeeper = sk;
						container.UpdateShopkeeperParts();
					}
				}
			}
		}

		void SpawnShopkeeper(Shopkeeper sk)
		{
			// Clears any previous figure so mvpRoot holds a single shopkeeper, which OnEnable and
			// UpdateMvp rely on when they look up the first matching child component.
			Utils.DestroyChildren(mvpRoot);

			string gender = sk.gender == "m" ? "male" : "female";
			Spine.Unity.SkeletonAnimation shopkeeper = Game.instance.assets.CloneGameObject<Spine.Unity.SkeletonAnimation>("shop_keeper_" + gender + "_front");
			ShopkeeperPartsContainer container = shopkeeper.GetComponent<ShopkeeperPartsContainer>();
			container.shopKeeper = sk;
			shopkeeper.transform.SetParent(mvpRoot, false);
			StartCoroutine(DisableParticlesInShopkeeper(container));
		}

		IEnumerator DisableParticlesInShopkeeper(ShopkeeperPartsContainer container)
		{
			// Waits one frame at a time until the figure is initialised; the null checks end the
			// wait and skip the removal if the figure was destroyed meanwhile.
			while (container != null && container.isInit == false)
				yield return null;

			if (container != null)
			{
				// Inactive particle objects are included, so particles that would only start later
				// are removed too.
				var particles = container.transform.GetComponentsInChildren<ParticleSystem>(true);
				if (particles.Length > 0)
				{
					foreach (var p in particles)
					{
						Game.instance.DestroyObject(p.gameObject);
					}
				}
			}
			yield return null;
		}
	}
}
