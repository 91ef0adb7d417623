/*
 * Replaces a UI element's geometry with a fan built from a CustomMesh, whose last vertex is the
 * center and whose other vertices run around the rim. Start, which OnEnable also calls, scales the
 * rim vertices by the RectTransform height and emits one quad per pair of rim vertices. It then
 * hands the quads and the mesh material to the CanvasRenderer. OnDisable clears the renderer
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks a CanvasRenderer to use a custom mesh
/// </summary>
[ExecuteInEditMode]
public class UseCustomMeshButton : MonoBehaviour
{
    public CustomMesh customMesh;

    private void Start()
    {
        // Force use of Custom Mesh on Image
        CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
        if (canvasRenderer == null || customMesh == null)
        {
            return;
        }

        var vertices = new List<UIVertex>();

        // center
        int ci = customMesh.vertices.Length - 1;
        UIVertex cent = new UIVertex();
        cent.position = customMesh.vertices[ci];
        cent.uv0 = customMesh.uvs[ci];
        float rectHeight = (transform as RectTransform).rect.height;

        transform.localScale = customMesh.transform.localScale / 770;

        // Vertices
        UIVertex[] v = new UIVertex[customMesh.vertices.Length];
        // The rim must hold an even number of vertices so they pair into quads.
        Debug.Assert((customMesh.vertices.Length - 1) % 2 == 0);
        for (int i = 0; i < customMesh.vertices.Length; i++)
        {
            v[i] = new UIVertex();
            v[i].position = customMesh.vertices[i] * rectHeight;
            v[i].uv0 = customMesh.uvs[i];
        }

        // Triangles
        int n = (customMesh.vertices.Length - 1) / 2;
        for (int i = 0; i < n; i++)
        {
            int ii = i * 2;
            // The last quad would reach the center index, so it wraps to v[0] to close the fan;
            // with 9 vertices, i = 3 gives ii + 2 = 8 and uses v[0].
            if (ii + 2 == (ci))
            {
                vertices.Add(v[0]);
            }
            else
            {
                vertices.Add(v[ii + 2]);
            }
            // Each group of four vertices is one quad: next rim vertex, center, current rim
            // vertex, and the rim vertex between them.
            vertices.Add(cent);
            vertices.Add(v[ii]);
            vertices.Add(v[ii + 1]);
        }

        canvasRenderer.Clear();
        canvasRenderer.SetVertices(vertices);
        canvasRenderer.SetMaterial(customMesh.material, null);
    }

    private void OnEnable()
    {
        // Rebuilds the geometry that OnDisable cleared; on first activation Unity calls OnEnable
        // before Start, so the build runs twice.
        Start();
    }

    private void OnDisable()
    {
        CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
        if (canvasRenderer == null)
        {
            return;
        }
        canvasRenderer.Clear();
    }
}
