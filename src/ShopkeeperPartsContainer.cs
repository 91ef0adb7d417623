/*
 * Dresses a shopkeeper's Spine body from its customization data. Child objects named after each
 * part type hold Attachments that receive the swappable parts, and five tinted materials color
 * skin, hair, shirt, pants and eyes. Start builds the static color palettes on first use and
 * caches the Attachments. It then gives each color group its own clone of the tint material,
 * applies the shopkeeper's parts and colors, and sets isInit. Without an assigned shopKeeper, the
 * current shop user's shopkeeper is shown and rebuilt whenever the logged-in user's shopkeeper
 * reports changes.
 */
using Bellanor;
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class ShopkeeperPartsContainer : MonoBehaviour
	{
		/// <summary>
		/// Copies the palette material's shader and color at construction and keeps the material
		/// itself for CopyPropertiesFromMaterial.
		/// </summary>
		public struct CustomMaterialInfo
		{
			public Material material;
			public Shader shader;
			public Color color;
			
			public CustomMaterialInfo(Material mat)
			{
				material = mat;
				shader = mat.shader;
				color = mat.color;
			}
		}

		public enum PartColor
		{
			Skin = 0,
			Hair,
			Shirt,
			Pants,
			Eyes,
			Invalid
		}
		/// <summary>
		/// InitColors fills this with the same dictionaries as the private palette fields, keyed by
		/// child name in each palette prefab. Invalid never gets an entry.
		/// </summary>
		public static Dictionary<PartColor, Dictionary<string, CustomMaterialInfo>> PartsColors = new Dictionary<PartColor, Dictionary<string, CustomMaterialInfo>>();
		
		/// <summary>
		/// Invalid is FindPart's not-found result and has no entry in partTypeToName.
		/// </summary>
		public enum PartTypes
		{
			Hair = 0,
			Face,
			Tattoo,
			Hat,
			Cape,
			Wings,
			leftArm,
			Invalid
		}
		
		public Shopkeeper shopKeeper;

		// Set once Start has cached the parts and drawn them (PveOverviewControl waits on it).
		public bool isInit;

		public bool isFemale
		{
			get
			{
				if (shopKeeper == null) {
					// The branches test differently: here only "f" counts as female, while with an
					// assigned shopkeeper anything except "m" does.
					return Game.instance.currentShopUser.Shopkeeper.gender == "f";
				} else {
					return shopKeeper.gender != "m";
				}
			}
		}
		/// <summary>
		/// Passed to each Attachment, so loaded part names get the "_b" suffix.
		/// </summary>
		public bool isBack;
		public Material skinTintMaterial;
		public SkeletonUtilitySubmeshRenderer[] skinMeshes;
		public SkeletonUtilitySubmeshRenderer[] hairMeshes;
		public SkeletonUtilitySubmeshRenderer[] shirtMeshes;
		public SkeletonUtilitySubmeshRenderer[] pantsMeshes;
		public SkeletonUtilitySubmeshRenderer[] eyesMeshes;

		/// <summary>
		/// Per-instance copies of skinTintMaterial, so recoloring one group leaves the asset and
		/// the other groups alone. They stay null when skinTintMaterial is unset.
		/// </summary>
		private Material _skinMaterialClone;
		private Material _hairMaterialClone;
		private Material _shirtMaterialClone;
		private Material _pantsMaterialClone;
		private Material _eyesMaterialClone;
		
		SkeletonAnimation _skeleton;

		/// <summary>
		/// Palette keys used when the shopkeeper has no color set. Each must exist as a child name
		/// in its palette prefab, or the dictionary lookup throws.
		/// </summary>
		private string _defaultSkin = "color_skin_white";
		private string _defaultHair = "color_hair_orange";
		private string _defaultShirt = "color_shirt_green";
		private string _defaultPants = "color_pants_white";
		private string _defaultEyes = "color_eyes_black";
		
		/// <summary>
		/// Static, so the palettes are built once and shared by every container. _skinColors also
		/// serves as InitColors' loaded flag.
		/// </summary>
		static Dictionary<string, CustomMaterialInfo> _skinColors;
		static Dictionary<string, CustomMaterialInfo> _hairColors;
		static Dictionary<string, CustomMaterialInfo> _shirtColors;
		static Dictionary<string, CustomMaterialInfo> _pantsColors;
		static Dictionary<string, CustomMaterialInfo> _eyesColors;

		/// <summary>
		/// Each name is both the child object holding that part's Attachment and the value FindPart
		/// compares with a customization's family.
		/// </summary>
		public static Dictionary<PartTypes, string> partTypeToName = new Dictionary<PartTypes, string> {
			{ PartTypes.Hair, "hair"},
			{ PartTypes.Face, "face"},
			{ PartTypes.Tattoo, "tattoo"},
			{ PartTypes.Hat, "hat"},
			{ PartTypes.Cape, "cape"},
			{ PartTypes.Wings, "wings"},
			{ PartTypes.leftArm, "leftArm"}
		};

		/// <summary>
		/// The last color passed to SetColor. It is reapplied at the end of Start, so a color set
		/// before Start reaches the cloned materials.
		/// </summary>
		Color _color = Color.white;

		Dictionary<PartTypes, Attachment> _attachments = new Dictionary<PartTypes, Attachment>();

		void Start()
		{
			InitColors();

			// Cache attachments
			foreach (KeyValuePair<PartTypes, string> partBName in partTypeToName) {
				// Every part type needs a child with exactly this name, because a missing child
				// returns null here and GetComponent then throws.
				Transform part = transform.FindChild(partBName.Value);
				_attachments[partBName.Key] = part.GetComponent<Attachment>();
				Debug.Assert(_attachments[partBName.Key] != null);
			}

			// Only containers without an assigned shopKeeper subscribe, and OnDestroy applies the
			// same test when unsubscribing.
			if (shopKeeper == null && Game.instance.user != null) {
				Game.instance.user.Shopkeeper.callbackContext.onChanges += OnShopkeeper;
			}

			if (skinTintMaterial != null) {
				//Skin
				_skinMaterialClone = GameObject.Instantiate(skinTintMaterial) as Material;
				foreach (SkeletonUtilitySubmeshRenderer smRender in skinMeshes) {
					smRender.overrideMaterial = _skinMaterialClone;
				}
				//Hair
				_hairMaterialClone = GameObject.Instantiate(skinTintMaterial) as Material;
				foreach (SkeletonUtilitySubmeshRenderer smRender in hairMeshes) {
					smRender.overrideMaterial = _hairMaterialClone;
				}
				//Shirt
				_shirtMaterialClone = GameObject.Instantiate(skinTintMaterial) as Material;
				foreach (SkeletonUtilitySubmeshRenderer smRender in shirtMeshes) {
					smRender.overrideMaterial = _shirtMaterialClone;
				}
				//Pants
				_pantsMaterialClone = GameObject.Instantiate(skinTintMaterial) as Material;
				foreach (SkeletonUtilitySubmeshRenderer smRender in pantsMeshes) {
					smRender.overrideMaterial = _pantsMaterialClone;
				}
				//Eyes
				_eyesMaterialClone = GameObject.Instantiate(skinTintMaterial) as Material;
				foreach (SkeletonUtilitySubmeshRenderer smRender in eyesMeshes) {
					smRender.overrideMaterial = _eyesMaterialClone;
				}
			} 

			// Must run after the material clones exist, because it ends by recoloring them.
			UpdateShopkeeperParts();

			SetColor(_color);

			isInit = true;
		}

		void OnDestroy()
		{
			if (shopKeeper == null && Game.instance.user != null) {
				Game.instance.user.Shopkeeper.callbackContext.onChanges -= OnShopkeeper;
			}
		}

		private void OnShopkeeper(object sender, CallbackArgs e)
		{
			UpdateShopkeeperParts();
		}

		public void UpdateShopkeeperParts() 
		{
			// Fetched lazily here rather than in Start; only ShowOnlyPart reads it.
			if (_skeleton == null) {
				_skeleton = GetComponent<SkeletonAnimation>();
			}
			
			if (Game.instance.user == null) {
				return;
			}
			
			// An assigned shopKeeper takes priority over the current shop user's shopkeeper.
			Shopkeeper shopkeeper = shopKeeper == null ? Game.instance.currentShopUser.Shopkeeper : shopKeeper;
			
			foreach (PartTypes partType in ShopkeeperPartsContainer.partTypeToName.Keys) {
				
				string itemUid = shopkeeper.GetCustomization(partType);
				
				// A part whose uid is null or absent from the customization data is left as it is,
				// not cleared.
				if (itemUid != null && Game.instance.data.shopkeeperCustomizationsData.ContainsKey(itemUid)) {
					
					ShopkeeperCustomizationData itemData = itemUid != null ? Game.instance.data.shopkeeperCustomizationsData[itemUid] : null;
					
					ChangePart(_attachments[partType], itemData);
				}
			}
			
			// The hat uid, when present, must exist in the data. No hat keeps the head visible,
			// while a hat with fullHead hides the hair meshes, face and tattoo.
			ShopkeeperCustomizationData headWear = shopkeeper.hat != null ? Game.instance.data.shopkeeperCustomizationsData[shopkeeper.hat] : null;

			if (headWear == null) {
				UpdateVisibleHead(true);
			} else {
				UpdateVisibleHead(!headWear.fullHead);
			}

			// Null color fields fall back to the default palette keys.
			ChangeSkinColor(shopkeeper.color_skin);
			ChangeHairColor(shopkeeper.color_hair);
			ChangeShirtColor(shopkeeper.color_shirt);
			ChangePantsColor(shopkeeper.color_pants);
			ChangeEyesColor(shopkeeper.color_eyes);
		}

		void UpdateVisibleHead(bool visible) {
			foreach (SkeletonUtilitySubmeshRenderer smRender in hairMeshes) {
				smRender.gameObject.SetActive(visible);
			}
			_attachments[PartTypes.Face].gameObject.SetActive(visible);
			_attachments[PartTypes.Tattoo].gameObject.SetActive(visible);
		}

		/// <summary>
		/// After one part is swapped, every other attachment restarts its Spine animation from time
		/// 0 so all parts stay in step.
		/// </summary>
		private void ChangePart(Attachment attachment, ShopkeeperCustomizationData cData) {
			
			if (cData != null) {
				attachment.ChangePart(cData.uid, isFemale, isBack);
			} else {
				attachment.ChangePart(null, false, false);
			}

			foreach (Attachment at in _attachments.Values) {
				if (at != attachment) {
					at.OnOtherAttachementChange();
				}
			}
		}

		/// <summary>
		/// Returns the first part type whose name equals cData.family, or Invalid when none
		/// matches.
		/// </summary>
		private PartTypes FindPart(ShopkeeperCustomizationData cData)
		{
			PartTypes partType = PartTypes.Invalid;
			foreach(KeyValuePair<PartTypes, string> kvp in partTypeToName) {
				if (kvp.Value == cData.family) {
					partType = kvp.Key;
					break;
				}
			}

			return partType;
		}

		/// <summary>
		/// Clears the part slot for that family, and removing a hat also shows the head again.
		/// </summary>
		public void UnEquipPart(ShopkeeperCustomizationData cData)
		{
			PartTypes partType = FindPart(cData);
			if (partType == PartTypes.Invalid) {
				return;
			}

			ChangePart(_attachments[partType], null);

			if (partType == PartTypes.Hat) {
				UpdateVisibleHead(true);
			}
		}

		public void ChangePart(ShopkeeperCustomizationData cData)
		{
			PartTypes partType = FindPart(cData);
			if (partType == PartTypes.Invalid) {
				return;
			}

			var attachment = _attachments[partType];
				
			ChangePart(attachment, cData);

			if (partType == PartTypes.Hat) {
				UpdateVisibleHead(!cData.fullHead);
			}
		}


		/// <summary>
		/// Strips every slot attachment whose bone name differs from the part's name, then switches
		/// the skeleton to "idle".
		/// </summary>
		private void ShowOnlyPart(PartTypes partToShow) {
			foreach (Spine.Slot slot in _skeleton.skeleton.Slots) {
				if (slot.Data.BoneData.name != partTypeToName[partToShow]) {
					slot.attachment = null;
				}
			}

			_skeleton.AnimationName = "idle";
		}
		
		/// <summary>
		/// Deactivates every attachment whose object name equals the part's name.
		/// </summary>
		private void HideAttachment(PartTypes typeToHide)
		{
			foreach (Attachment attachment in _attachments.Values) {
				if (attachment.gameObject.name == partTypeToName[typeToHide]) {
					attachment.gameObject.SetActive(false);
				}
			}
		}

		public void ChangeColor(PartColor color, string colorName)
		{
			switch (color) {
			case PartColor.Skin:
				ChangeSkinColor(colorName);
				break;
			case PartColor.Hair:
				ChangeHairColor(colorName);
				break;
			case PartColor.Shirt:
				ChangeShirtColor(colorName);
				break;
			case PartColor.Eyes:
				ChangeEyesColor(colorName);
				break;
			case PartColor.Pants:
				ChangePantsColor(colorName);
				break;
			}
		}

		/// <summary>
		/// Skin copies all properties of the palette material, not only its color, then restores
		/// the clone's own main texture, which the copy overwrites.
		/// </summary>
		private void ChangeSkinColor(string colorName)
		{
			string cName = (colorName != null) ? colorName : _defaultSkin;

			var tx = _skinMaterialClone.mainTexture;
			_skinMaterialClone.shader = _skinColors[cName].shader;
			_skinMaterialClone.CopyPropertiesFromMaterial(_skinColors[cName].material);
			_skinMaterialClone.mainTexture = tx;
		}

		private void ChangeHairColor(string colorName)
		{
			string cName = (colorName != null) ? colorName : _defaultHair;

			// Hair, shirt, eyes and pants take only color and shader, so their clones keep their
			// textures and other properties.
			_hairMaterialClone.color = _hairColors[cName].color;
			_hairMaterialClone.shader = _hairColors[cName].shader;
		}

		private void ChangeShirtColor(string colorName)
		{
			string cName = (colorName != null) ? colorName : _defaultShirt;

			_shirtMaterialClone.color = _shirtColors[cName].color;
			_shirtMaterialClone.shader = _shirtColors[cName].shader;
		}

		private void ChangeEyesColor(string colorName)
		{
			string cName = (colorName != null) ? colorName : _defaultEyes;
			_eyesMaterialClone.color = _eyesColors[cName].color;
			_eyesMaterialClone.shader = _eyesColors[cName].shader;
		}

		private void ChangePantsColor(string colorName)
		{
			string cName = (colorName != null) ? colorName : _defaultPants;
			_pantsMaterialClone.color = _pantsColors[cName].color;
			_pantsMaterialClone.shader = _pantsColors[cName].shader;
		}

		private void InitColors()
		{
			// Runs once, because the palettes are static and _skinColors is assigned before
			// anything else.
			if (_skinColors != null ) {
				return;
			}

			_skinColors = new Dictionary<string, CustomMaterialInfo>();
			{
				// Each palette prefab's children carry the color materials, keyed by child name. A
				// later child with a duplicate name replaces the earlier one, and the cloned
				// prefab is destroyed after reading.
				GameObject sColorsLoader = Game.instance.assets.CloneGameObject("ShopkeeperSkinColors");
				foreach (Transform child in sColorsLoader.transform) {
					_skinColors[child.name] = new CustomMaterialInfo(child.renderer.material);
				}
				PartsColors[PartColor.Skin] = _skinColors;
				Game.instance.DestroyObject(sColorsLoader);
			}


			_hairColors = new Dictionary<string, CustomMaterialInfo>();
			{
				GameObject hColorsLoader = Game.instance.assets.CloneGameObject("ShopkeeperHairColors");
				foreach (Transform child in hColorsLoader.transform) {
					_hairColors[child.name] = new CustomMaterialInfo(child.renderer.material);
				}
				PartsColors[PartColor.Hair] = _hairColors;
				Game.instance.DestroyObject(hColorsLoader);
			}

			_shirtColors = new Dictionary<string, CustomMaterialInfo>();
			{
				GameObject sColorsLoader = Game.instance.assets.CloneGameObject("ShopkeeperShirtColors");
				foreach (Transform child in sColorsLoader.transform) {
					_shirtColors[child.name] = new CustomMaterialInfo(child.renderer.material);
				}
				PartsColors[PartColor.Shirt] = _shirtColors;
				Game.instance.DestroyObject(sColorsLoader);
			}

			_pantsColors = new Dictionary<string, CustomMaterialInfo>();
			{
				GameObject pColorsLoader = Game.instance.assets.CloneGameObject("ShopkeeperPantsColors");
				foreach (Transform child in pColorsLoader.transform) {
					_pantsColors[child.name] = new CustomMaterialInfo(child.renderer.material);
				}
				PartsColors[PartColor.Pants] = _pantsColors;
				Game.instance.DestroyObject(pColorsLoader);
			}

			_eyesColors = new Dictionary<string, CustomMaterialInfo>();
			{
				GameObject eColorsLoader = Game.instance.assets.CloneGameObject("ShopkeeperEyesColors");
				foreach (Transform child in eColorsLoader.transform) {
					_eyesColors[child.name] = new CustomMaterialInfo(child.renderer.material);
				}
				PartsColors[PartColor.Eyes] = _eyesColors;
				Game.instance.DestroyObject(eColorsLoader);
			}
		}

		/// <summary>
		/// Only alpha changes on the body materials, which keep their palette RGB, while
		/// attachments receive the whole color. Example: Color(1,0,0,0.5) leaves a green shirt
		/// green at half alpha.
		/// </summary>
		public void SetColor(Color c)
		{
			if (_skinMaterialClone != null) {
				_skinMaterialClone.color = new Color(_skinMaterialClone.color.r, _skinMaterialClone.color.g, _skinMaterialClone.color.b, c.a);
			}
			
			if (_hairMaterialClone != null) {
				_hairMaterialClone.color = new Color(_hairMaterialClone.color.r, _hairMaterialClone.color.g, _hairMaterialClone.color.b, c.a);
			}
			
			if (_shirtMaterialClone) {
				_shirtMaterialClone.color = new Color(_shirtMaterialClone.color.r, _shirtMaterialClone.color.g, _shirtMaterialClone.color.b, c.a);
			}
			
			if (_pantsMaterialClone) {
				_pantsMaterialClone.color = new Color(_pantsMaterialClone.color.r, _pantsMaterialClone.color.g, _pantsMaterialClone.color.b, c.a);
			}

			if (_eyesMaterialClone) {
				_eyesMaterialClone.color = new Color(_eyesMaterialClone.color.r, _eyesMaterialClone.color.g, _eyesMaterialClone.color.b, c.a);
			}

			foreach (Attachment attachment in _attachments.Values) {
				attachment.SetColor(c);
			}

			_color = c;
		}
	}
}
