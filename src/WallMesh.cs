/*
 * Builds one wall quad for the isometric view. The quad stands upright, runs isoWidth tiles along
 * Floor.yGraphicUnitVector, and rises height units. UpdateMesh regenerates the mesh into the
 * MeshFilter, and UpdateCollider copies the quad's four corners into an existing
 * PolygonCollider2D. meshSizeOffset enlarges the quad, while the texture's U range is tied to
 * isoWidth so the texture repeats once per tile.
 */
using UnityEngine;


namespace Bellanor
{
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class WallMesh : PickableMesh
    {
        public float meshSizeOffset = 0f;

        public float height = 5f;
        public int isoWidth = 1;

        public Vector2 uvScale = Vector2.one;
        public Vector2 uvOffset = Vector2.zero;

        override protected void UpdateMesh()
        {
            _mesh = GetWallMesh(height, isoWidth, uvScale, uvOffset, meshSizeOffset);
            GetComponent<MeshFilter>().mesh = _mesh;
        }

        Mesh GetWallMesh(float wallHeight, float wallIsoWidth, Vector2 walluvScale, Vector2 wallUvOffset, float wallSizeOffset)
        {
            Mesh wall = new Mesh();
            Vector3[] wallVertices = new Vector3[4];
            Vector2[] wallUV = new Vector2[4];
            // Corner layout: 0 is top far, 1 is bottom at the origin, 2 is top at the origin, and
            // 3 is bottom far.
            int[] wallTriangles = new int[6]
            {
		        // Top ccw
		        0, 1, 2,
		        // Bottom cw
		        0, 3, 1
            };

            // Width grows by 30% of the offset and height by the whole offset. For example, offset
            // 1 on width 2 and height 5 gives 2.3 by 6. Only the far edge and the top move,
            // because vertex 1 stays at the origin.
            wallIsoWidth += wallSizeOffset * .3f;
            wallHeight += wallSizeOffset;

            wallVertices[0] = wallIsoWidth * Floor.yGraphicUnitVector + new Vector3(0, wallHeight, 0);
            wallVertices[1] = Vector3.zero;
            wallVertices[2] = new Vector3(0, wallHeight, 0);
            wallVertices[3] = wallIsoWidth * Floor.yGraphicUnitVector;

            // U scale is set from the isoWidth field, without the size offset, so U runs
            // 0..isoWidth. V keeps uvScale.y, and the incoming uvScale.x is discarded.
            walluvScale = new Vector2(isoWidth, walluvScale.y);
            wallUV[0] = Vector2.Scale(new Vector2(1, 1), walluvScale) + wallUvOffset;
            wallUV[1] = Vector2.Scale(new Vector2(0, 0), walluvScale) + wallUvOffset;
            wallUV[2] = Vector2.Scale(new Vector2(0, 1), walluvScale) + wallUvOffset;
            wallUV[3] = Vector2.Scale(new Vector2(1, 0), walluvScale) + wallUvOffset;

            wall.vertices = wallVertices;
            wall.uv = wallUV;
            wall.triangles = wallTriangles;


            return wall;
        }

        override protected void UpdateCollider()
        {
            if (_mesh != null)
            {
                _collider = gameObject.GetComponent<PolygonCollider2D>();
                // Without a PolygonCollider2D on this object, the collider is left unset.
                if (_collider == null)
                    return;

                // Corners are ordered around the outline (top far, bottom far, bottom origin, top
                // origin) so the polygon does not cross itself.
                Vector2[] points = new Vector2[4];
                points[0] = new Vector2(_mesh.vertices[0].x, _mesh.vertices[0].y);
                points[1] = new Vector2(_mesh.vertices[3].x, _mesh.vertices[3].y);
                points[2] = new Vector2(_mesh.vertices[1].x, _mesh.vertices[1].y);
                points[3] = new Vector2(_mesh.vertices[2].x, _mesh.vertices[2].y);

                _collider.points = points;
            }
        }
    }
}
