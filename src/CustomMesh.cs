using UnityEngine;

/// <summary>
/// A fan mesh authored in the editor (rim vertices in pairs, the centre last) that
/// UseCustomMeshButton draws on a CanvasRenderer. When no vertices were authored, they are read
/// from the MeshFilter on the same object.
/// </summary>
public class CustomMesh : MonoBehaviour
{
	public Vector3[] vertices;
	public Vector2[] uvs;
	public Material material;

	private void Awake()
	{
		if (vertices != null && vertices.Length > 0)
		{
			return;
		}

		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			vertices = filter.sharedMesh.vertices;
			uvs = filter.sharedMesh.uv;
		}

		if (material == null)
		{
			Renderer meshRenderer = GetComponent<Renderer>();
			if (meshRenderer != null)
			{
				material = meshRenderer.sharedMaterial;
			}
		}
	}
}
