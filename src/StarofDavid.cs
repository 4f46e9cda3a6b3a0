/*
 * Builds a flat fan mesh with one spoke per value in vs, evenly spaced around a centre; each
 * spoke's length is its value divided by fullStrength. NewView creates the GameObject with a
 * filter, a renderer, the shared Sprites/Default material and this component. UpdateData can then
 * be called repeatedly and reuses the same Mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarofDavid : MonoBehaviour
{
    public void UpdateData(float[] vs,List<Color> colors = null) {
        if (mesh == null) {
            mesh = new Mesh();
            gameObject.GetComponent<MeshFilter>().mesh = mesh;
        }
        // Set off in any direction initially (default of Vector3.up).
        Vector3 forward = new Vector3(0.0f, 1.0f, 0.0f);
        int num = vs.Length;
        List<Vector3> linevex = new List<Vector3>(num);
        float rotationAngle = 360f / num;
        for (int i = 0; i < vs.Length; i++)
        {
            // Spokes are 360/num degrees apart, starting 30 degrees off vertical; with six values
            // they sit at -30, 30, 90, 150, 210 and 270 degrees.
            float degAngle = (i * rotationAngle) - 30;
            float rad = Mathf.Deg2Rad * degAngle;
            float sin = Mathf.Sin(rad);
            float cos = Mathf.Cos(rad);
            // Rotating the up vector gives (sin, cos, 0), so angles increase clockwise with x to
            // the right and y up.
            linevex.Add(new Vector3(
                forward.x * cos + forward.y * sin,
                -forward.x * sin + forward.y * cos,
                0));
        }

        int num1 = num + 1;
        List<Vector3> verse = new List<Vector3>(num1);
        // Vertex 0 is the centre and vertex i+1 is spoke i, so the mesh has num + 1 vertices.
        verse.Add(Vector3.zero);
        for (int i = 1; i < num1; i++)
        {
            int i1 = i - 1;
            verse.Add(linevex[i1] * vs[i1]/fullStrength * 1f);
        }

        mesh.SetVertices(verse);
        if (colors == null)
        {
            // Default colours: one per vertex, all set to the component's colour.
            colors = new List<Color>();
            colors.Add(color);
            for (int i = 0; i < num; i++)
            {
                colors.Add(color);
            }
        }
        mesh.SetColors(colors);

        int[] vor = new int[num * 3];
        for (int i = 0; i < num; i++)
        {
            int j = 3 * i;
            vor[j] = 0;
            vor[j + 1] = i + 1;
            // Each triangle joins the centre with spoke i and the next spoke, and the last wraps
            // back to vertex 1; with six values, i = 5 gives (0, 6, 1).
            vor[j + 2] = i + 2 > num ? i + 2 - num : i+2;
        }
        mesh.SetIndices(vor, MeshTopology.Triangles, 0);
    }

    Mesh mesh;
    Color color;
    float fullStrength = 1f;
    static Material mat = new Material(Shader.Find("Sprites/Default"));

    public static StarofDavid NewView(Color c, float f = 1f) {
        var go = new GameObject("_StarofDavid");
        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        var star = go.AddComponent<StarofDavid>();
        star.color = c;
        star.fullStrength = f;
        return star;
    }
}
