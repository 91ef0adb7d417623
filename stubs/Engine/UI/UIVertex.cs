// Stand-in for Unity's UnityEngine.UIVertex: one vertex of a UI mesh as handed to a CanvasRenderer.
namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector2 uv0;
	}
}
