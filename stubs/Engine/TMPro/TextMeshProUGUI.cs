// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: the UI (canvas) text component.
using UnityEngine;

namespace TMPro
{
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
