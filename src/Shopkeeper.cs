/*
 * Stores the shopkeeper's look as synced fields plus the uids of unlocked customizations. It
 * answers whether a customization is unlocked or equipped, and which uid fills a given part.
 * IsCustomizationEquiped finds the field by name through reflection, so a customization's family
 * must equal one of this class's field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Shopkeeper : NetworkObject
	{
		[NetworkObjectAttributeAlias("gender")]
		public Field<string> gender;
		[NetworkObjectAttributeAlias("face")]
		public string face;
		[NetworkObjectAttributeAlias("tattoo")]
		public string tattoo;
		[NetworkObjectAttributeAlias("hair")]
		public string hair;
		[NetworkObjectAttributeAlias("hat")]
		public string hat;
        [NetworkObjectAttributeAlias("cape")]
        public string cape;
        [NetworkObjectAttributeAlias("wings")]
        public string wings;
        [NetworkObjectAttributeAlias("leftArm")]
        public string leftArm;

        [NetworkObjectAttributeAlias("color_skin")]
		public string color_skin;
		[NetworkObjectAttributeAlias("color_hair")]
		public string color_hair;
		[NetworkObjectAttributeAlias("color_shirt")]
		public string color_shirt;
		[NetworkObjectAttributeAlias("color_pants")]
		public string color_pants;
		[NetworkObjectAttributeAlias("color_eyes")]
		public string color_eyes;


        [NetworkObjectAttributeAlias("unlocks")]
        public List<object> unlocks;

        public bool IsCustomizationUnlocked(ShopkeeperCustomizationData cData)
        {
            // A null customization is neither unlocked nor equipped.
            if (cData != null)
                return unlocks.Contains(cData.uid);
            return false;
        }

        public bool IsCustomizationEquiped(ShopkeeperCustomizationData cData)
        {
            if (cData != null)
            {
                // family is used as a field name, for example "hat" reads the hat field.
                FieldInfo finfo = this.GetType().GetField(cData.family);
                object curValue = finfo.GetValue(this);
                // A null uid counts as equipped exactly when the field is null.
                if (cData.uid == null && curValue == null)
                    return true;
                else if(cData.uid == null)
                    return curValue == null;
                // String.CompareTo(object) returns 1 for a null field, so a customization with a
                // uid is never equipped on an empty part.
                return (cData.uid.CompareTo(curValue) == 0);
            }
            else
            {
                return false;
            }
        }

        public string GetCustomization(ShopkeeperPartsContainer.PartTypes partType)
        {
            // Only part fields are mapped; gender and the color fields have no PartTypes case
            // here.
            switch (partType)
            {
                case ShopkeeperPartsContainer.PartTypes.Cape:   return cape;
                case ShopkeeperPartsContainer.PartTypes.Face:   return face;
                case ShopkeeperPartsContainer.PartTypes.Hair:   return hair;
                case ShopkeeperPartsContainer.PartTypes.Hat:    return hat;
                case ShopkeeperPartsContainer.PartTypes.Tattoo: return tattoo;
                case ShopkeeperPartsContainer.PartTypes.Wings:  return wings;
                case ShopkeeperPartsContainer.PartTypes.leftArm:  return leftArm;

                // Any other part type trips the assertion and falls through to return null.
                default:
                    Debug.Assert(false, "Missing part, need to update the code!");
                    break;
            }
            return null;
        }


	}
}
