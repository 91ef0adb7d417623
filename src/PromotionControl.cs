/*
 * Shows one promotion by cloning a template named "PromotionTemplate" plus the promotion's name
 * and handing it the promotion through PromotionTemplateData. Each update first destroys the
 * previous clone.
 */
using UnityEngine;

namespace Bellanor
{
	public class PromotionControl : SelectableObjectControl
	{
		GameObject _gObj;

		Promotion promotion { get { return data as Promotion; } }

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				if (_gObj != null)
				{
					Destroy(_gObj);
					_gObj = null;
				}

				_gObj = Game.instance.assets.CloneGameObject("PromotionTemplate" + promotion.name);
				if (_gObj != null)
				{
					PromotionTemplateData promotionData = _gObj.GetComponent<PromotionTemplateData>();
					promotionData.promotion = promotion;

					_gObj.transform.SetParent(rectTransform, false);
				}
			}
		}
	}
}
