/*
 * Builds a flat four-corner mesh spanning sizeX steps along Floor's graphic x axis and sizeY along
 * its y axis, and sets the renderer's texture tiling to match. OnEnable builds it, and each later
 * UpdateMesh call replaces the MeshFilter's mesh with a new one.
 */
using UnityEngine;

namespace Bellanor
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    public class IsoMesh : MonoBehaviour
    {
        public int sizeX;
        public int sizeY;
        public Vector2 uvScale = Vector2.one;
        private Vector3[] _vertices;
        private Vector2[] _uvs;       
        private int[] _triangles;
        private Mesh _mesh;

        void OnEnable()
        {
            UpdateMesh();
        }

        public void UpdateMesh()
        {
            _mesh = new Mesh();
            GetComponent<MeshFilter>().mesh = _mesh;

            _vertices = new Vector3[8];
            _uvs = new Vector2[8];
            // Two triangles that share the diagonal from the far corner (0) to the origin (1).
            _triangles = new int[] { 0, 1, 2, 0, 3, 1 };

            _vertices[0] = sizeX*Floor.xGraphicUnitVector + sizeY*Floor.yGraphicUnitVector;
            _vertices[1] = Vector3.zero;
            _vertices[2] = sizeX * Floor.xGraphicUnitVector;
            _vertices[3] = sizeY * Floor.yGraphicUnitVector;

            _uvs[0] = new Vector2(1, 1);
            _uvs[1] = new Vector2(0, 0);
            _uvs[2] = new Vector2(0, 1);
            _uvs[3] = new Vector2(1, 0);

            _mesh.vertices = _vertices;
            _mesh.uv = _uvs;
            _mesh.triangles = _triangles;

            // U runs along the y edge and v along the x edge, so the tiling swaps the sizes: sizeX
            // 3 and sizeY 2 give a scale of (2, 3) before uvScale.
            if (Application.isPlaying)
            {
                renderer.material.mainTextureScale = Vector2.Scale(new Vector2(sizeY, sizeX), uvScale);
            }
            else
            {
                renderer.sharedMaterial.mainTextureScale = Vector2.Scale(new Vector2(sizeY, sizeX), uvScale);
            }
        }
    }
}
