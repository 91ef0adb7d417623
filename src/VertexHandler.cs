/*
 * Builds an editable fan mesh from the parent PolygonCollider2D's points and keeps it in step with
 * draggable handle objects. OnEnable creates one child tagged "handle" per point and one at the
 * centroid. It triangulates the polygon as a fan around the centroid, then computes normals and
 * UVs for each vertex. Update copies handle positions into the vertices each frame and pushes the
 * outer vertices outward along their normals. OnDisable destroys the handles.
 */
using UnityEngine;

using Bellanor;

[ExecuteInEditMode]
public class VertexHandler : MonoBehaviour {
	
	Mesh mesh;
	Vector3[] verts;

	GameObject[] handles;

	void OnEnable(){
		mesh = new Mesh();   

		Vector2[] points = GetComponentInParent<PolygonCollider2D>().points;
		// One extra slot for the centre; vertex i and handle i always refer to the same point.
		verts = new Vector3[points.Length+1];
		handles = new GameObject[points.Length+1];
		
		Vector3 center;
		center = new Vector3();
		
		//generate handles for manual adj.
		int i=0;
		foreach(Vector2 v in points){
			GameObject go= new GameObject("handle");
			go.transform.parent = this.transform;
			go.transform.localPosition = v;
			go.tag = "handle";
			handles[i] = go;
			
			verts[i++] = new Vector3(v.x, v.y);
			center += verts[i-1];
		}
		// Centroid is the plain average: the square (0,0),(2,0),(2,2),(0,2) gives (1,1).
		center /= points.Length;
		
		//make center handle
		int cIndex = points.Length;
		verts[cIndex] = center;
		
		GameObject c = new GameObject("handle");
		c.transform.parent = this.transform;
		c.transform.localPosition = center;
		c.tag = "handle";
		handles[cIndex] = c;
		
		//tris
		var tris = new System.Collections.Generic.List<int>();
		// Fan triangles (centre, i+1, i) per edge: for 4 points, (4,1,0), (4,2,1), (4,3,2), then
		// the closing (4,0,3) below.
		for(i=0; i<(cIndex-1); i++){
			tris.Add(cIndex);
			tris.Add(i+1);
			tris.Add(i);
		}
		//close poly
		tris.Add(cIndex);
		tris.Add(0);
		tris.Add(cIndex-1);
		
		//assign
		GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = verts;
		mesh.triangles = tris.ToArray();
		
		//generate normals about local transform origin
		Vector3[] normals = new Vector3[cIndex+1];
		for (i=0; i<cIndex; i++){
			Vector3 dirForward, dirBack;
			if(i==0){
				dirBack = (verts[cIndex-1]-verts[0]).normalized;
				dirForward = (verts[i+1]-verts[0]).normalized;
			}else if(i==cIndex-1){
				dirBack = (verts[i-1]-verts[i]).normalized;
				dirForward = (verts[0]-verts[i]).normalized;
			}else{
				dirBack = (verts[i-1]-verts[i]).normalized;
				dirForward = (verts[i+1]-verts[i]).normalized;
			}
			
			// The average of the directions to both neighbours follows the corner's bisector; it
			// is flipped below when it points toward the centre, so every normal faces outward.
			Vector3 nrm = ((dirForward+dirBack)/2f).normalized;
			
			Vector3 dir = verts[i]-center;
			
			bool inv = Vector3.Dot(nrm,dir)<0;
			
			if(inv){
				nrm.Scale(new Vector3(-1,-1,-1));
			}
			
			normals[i]=nrm;
		}
		
		mesh.normals = normals;

        Vector2[] uvs = new Vector2[cIndex + 1];
        uvs[cIndex] = new Vector2(0.5f, 0.5f);
		for (i=0; i<cIndex; i++){
			Vector2 v = new Vector2(verts[i].x*10f,verts[i].y*10f);
            uvs[i] = v + uvs[cIndex];
            uvs[i].x = Mathf.Clamp(uvs[i].x, 0, 1f);
            uvs[i].y = Mathf.Clamp(uvs[i].y, 0, 1f);

            // Final UV is the vertex x and y scaled by 0.396 around 0.5: vertex (1,0) maps to
            // (0.896, 0.5), and the centre stays at (0.5, 0.5).
            Vector3 magic = verts[i] * 0.396f + new Vector3(0.5f, 0.5f, 0.5f);
            uvs[i] = magic;
		}
		
		mesh.uv = uvs;
	}
	
	void OnDisable(){
		// This removes only the handles created by this object.
		foreach(GameObject go in handles){
			DestroyImmediate(go);
		}
	}
	
	void Update () {
		
		//update mesh based on handle position
		for(int i=0; i<verts.Length; i++){
			// Handle positions are reread every frame, so the outward push below starts over each
			// frame instead of adding up.
			verts[i] = handles[i].transform.localPosition;

		}
		mesh.vertices = verts;
		mesh.RecalculateBounds();
		
		// Leaves out the centre vertex and moves each outer vertex 0.05 along the normals set in
		// OnEnable.
		for(int i=0; i<verts.Length-1; i++){
			verts[i] = verts[i] +mesh.normals[i]*0.05f;
			
		}
		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}	
}
