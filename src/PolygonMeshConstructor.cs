/*
 * Builds a flat polygon mesh in the XY plane as a fan of triangles around a center vertex, and
 * puts it on the attached MeshFilter. Each outer vertex's distance from the center is edges_long
 * times its own coefficient, and the coefficient list's length sets the vertex count.
 */
using System.Collections.Generic;
using UnityEngine;

//正多角形のメッシュ（多角形のステータス表示用に使用)
public class PolygonMeshConstructor : MonoBehaviour {
	
	public int edges = 6;
	
	public float edges_long = 100f;
	
	public void Init(List<float> edgeCoeff) {
		edges= edgeCoeff.Count;
		Vector3[] vertices = new Vector3[edges + 1];
		Vector2[] uv = new Vector2[edges+1];
		int[] triangles = new int[edges*3];
		
		Mesh mesh = new Mesh();
		
		vertices[0] = Vector3.zero;
		uv[0] = Vector2.zero;
		for( int i = 0; i < edges; i++ ) {
			//多角形のi番目の点
			float degree = (360f/edges)*i + (180f/edges); //度数
			//ローカル座標として正多角形の点を定める
			vertices[i + 1] = new Vector3( Mathf.Cos(degree*Mathf.Deg2Rad), Mathf.Sin(degree*Mathf.Deg2Rad), 0) * edges_long * edgeCoeff[i];
			//テクスチャ座標を定める
			uv[i + 1] = new Vector2( Mathf.Cos(degree*Mathf.Deg2Rad), Mathf.Sin(degree*Mathf.Deg2Rad));
		}

		for( int i = 0; i < edges; i++ ) {
			triangles[i*3]     = 0;
			triangles[i*3 + 1] = i + 1;
			// For 6 edges, the last triangle (i = 5) gets (6 % 6) + 1 = 1, which closes the fan
			// back to the first outer vertex.
			triangles[i*3 + 2] = (i+1)%edges+1; // この式：0～(edges-1)を超える場合は0, 0～(edges-1)内ならばそのまま
		}
		
		GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
	}
}
