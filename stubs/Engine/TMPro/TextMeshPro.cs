// Stand-in for TextMesh Pro's TMPro.TextMeshPro: the 3D (world-space, mesh renderer) text component.
using UnityEngine;

namespace TMPro
{
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class TextMeshPro : TMP_Text
	{
	}
}
