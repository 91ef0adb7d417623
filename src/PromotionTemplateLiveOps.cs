/*
 * Promotion template variant that adds nothing to PromotionTemplateControl's behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Bellanor
{
	public class PromotionTemplateLiveOps : PromotionTemplateControl
	{
	}
}
