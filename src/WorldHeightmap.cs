/*
 * Builds terrain mesh data from a grayscale heightmap. Each grid point samples the texture and
 * raises its vertex by grayscale times height, and the grid can optionally be wrapped onto a
 * sphere. Both generator methods fill caller-supplied vertex, triangle and UV lists for a
 * rectangular block of grid indices given by min and max bounds. They contain the same sampling
 * and triangulation code.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldHeightmap : MonoBehaviour {

	public Texture2D heightmapTexture;
	public Material material;

	public int resolutionLon = 50;
	public float size = 100;
	public float height = 100; // maximum height, based on grayscale value
    public int split = 1;

    public bool MakeBall = false;

	public bool writeFiles = false;

	public GameObject[] generated;

    private void GenerateStandard (List<Vector3> verts, List<int> tris, List<Vector2> uvs, int resolutionLat, int resolutionLon, float size, float sizey, int min_i, int max_i, int min_j, int max_j)
    {
        Texture2D tex = heightmapTexture;
        // i runs along longitude (x) and j along latitude (z). Both bounds are inclusive, so a
        // block from 0 to 10 has 11 points per side.
        for (int i = min_i; i <= max_i; i++)
        {
            // Integer math maps a grid index to a pixel. For example, i = 25 with resolutionLon 50
            // on a 1024-wide texture gives pixel 512.
            int texI = i * tex.width / resolutionLon;
            // Over the full grid, u spans 0 to size and v spans 0 to sizey.
            float u = size * (i / (float)resolutionLon);
            for (int j = min_j; j <= max_j; j++)
            {
                int texJ = j * tex.height / resolutionLat;
                float v = sizey * (j / (float)resolutionLat);
                float texcolor = tex.GetPixel(texI, texJ).grayscale;

                float vv = texcolor * height;
                var vertex = new Vector3(u, vv, v);

                if (MakeBall)
                {
                    // The radius makes the sphere's circumference equal size. v maps to latitude
                    // from -90 to 90 degrees and u to longitude from -180 to 180, and the sampled
                    // height is added to the radius. For example, u = size/2 gives longitude 0.
                    var radius = size / (2 * Mathf.PI);
                    var rad = Mathf.PI / 180 * (-90 + 180 * v / sizey);
                    var rod = Mathf.PI / 180 * (-180 + 360 * u / size);
                    var rrr = radius + vv;

                    vertex = new Vector3(
                        Mathf.Cos(rad) * Mathf.Cos(rod) * rrr,
                        Mathf.Cos(rad) * Mathf.Sin(rod) * rrr,
                        -Mathf.Sin(rad) * rrr
                        );
                }

                verts.Add(vertex);

                // UVs cover the whole map from 0 to 1, so each block samples its own part of the
                // texture.
                uvs.Add(new Vector2(1f * i / resolutionLon, 1f * j / resolutionLat));

                // Indices are local to the block: point (i2, j2) is vertex w*i2 + j2 in the order
                // added. The lists must therefore start empty for each block.
                var i2 = i - min_i;
                var j2 = j - min_j;
                var w = max_j - min_j + 1;

                // Each point builds the quad back to its lower neighbours, so the first row and
                // column add vertices but no triangles. For example, with w = 3, point (1,1) adds
                // triangles 4,3,0 and 0,1,4.
                if (i2 == 0 || j2 == 0)
                {
                    continue;
                }

                tris.Add(w * i2 + j2);
                tris.Add(w * i2 + j2 - 1);
                tris.Add(w * (i2 - 1) + j2 - 1);

                tris.Add(w * (i2 - 1) + j2 - 1);
                tris.Add(w * (i2 - 1) + j2);
                tris.Add(w * i2 + j2);
            }
        }
    }

    /// <summary>
    /// Produces the same grid, height sampling, UVs and triangles as GenerateStandard.
    /// </summary>
    private void GenerateVoxel (List<Vector3> verts, List<int> tris, List<Vector2> uvs, int resolutionLat, int resolutionLon, float size, float sizey, int min_i, int max_i, int min_j, int max_j)
    {
        Texture2D tex = heightmapTexture;
        for (int i = min_i; i <= max_i; i++)
        {
            int texI = i * tex.width / resolutionLon;
            float u = size * (i / (float)resolutionLon);
            for (int j = min_j; j <= max_j; j++)
            {
                int texJ = j * tex.height / resolutionLat;
                float v = sizey * (j / (float)resolutionLat);
                float texcolor = tex.GetPixel(texI, texJ).grayscale;

                float vv = texcolor * height;
                var vertex = new Vector3(u, vv, v);

                if (MakeBall)
                {
                    var radius = size / (2 * Mathf.PI);
                    var rad = Mathf.PI / 180 * (-90 + 180 * v / sizey);
                    var rod = Mathf.PI / 180 * (-180 + 360 * u / size);
                    var rrr = radius + vv;

                    vertex = new Vector3(
                        Mathf.Cos(rad) * Mathf.Cos(rod) * rrr,
                        Mathf.Cos(rad) * Mathf.Sin(rod) * rrr,
                        -Mathf.Sin(rad) * rrr
                        );
                }

                verts.Add(vertex);

                uvs.Add(new Vector2(1f * i / resolutionLon, 1f * j / resolutionLat));

                var i2 = i - min_i;
                var j2 = j - min_j;
                var w = max_j - min_j + 1;

                // The first row and column of the block only add vertices; every later point
                // closes one quad of two triangles.
                if (i2 == 0 || j2 == 0)
                {
                    continue;
                }

                tris.Add(w * i2 + j2);
                tris.Add(w * i2 + j2 - 1);
                tris.Add(w * (i2 - 1) + j2 - 1);

                tris.Add(w * (i2 - 1) + j2 - 1);
                tris.Add(w * (i2 - 1) + j2);
                tris.Add(w * i2 + j2);
            }
        }
    }
}
