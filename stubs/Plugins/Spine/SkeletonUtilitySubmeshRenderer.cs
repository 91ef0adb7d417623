// Stands in for spine-unity's SkeletonUtilitySubmeshRenderer (Spine.Unity): a renderer for one part
// (submesh) of a skeleton, with an optional material that replaces the part's own. Nothing is drawn;
// the material is kept.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonUtilitySubmeshRenderer : MonoBehaviour
	{
		/// <summary>Material drawn instead of the part's own (none when null).</summary>
		public Material overrideMaterial;
	}
}
