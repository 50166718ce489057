/*
 * Creates and refreshes the mesh objects for tiles. It keeps four quadrant colour arrays, each
 * with one RGBA channel set to 1, and sets them as vertex colours so every vertex shows which
 * quadrant of its parent the tile covers. CreateObject builds a new child object with a MeshFilter
 * and a MeshRenderer that neither casts nor receives shadows. AddMesh writes geometry into an
 * existing filter and is used both at creation and for later updates.
 */
using UnityEngine;

namespace WPM
{
    public class TileRendererFactory
    {
        int verticesInATile;
        /// <summary>
        /// Indexed by quadrant 0..3; each array has verticesInATile entries, and the same array
        /// goes to every tile of that quadrant.
        /// </summary>
        public Color[][] meshColors;    // Colors for 4 different squads, to draw to which part of the mesh does the tile belong

        // Somewhat special tile color for debugging
        Color color1000 = new Color(1, 0, 0, 0);
        public TileRendererFactory(int verticesInATile)
        {
            this.verticesInATile = verticesInATile;
            SetTileColors();
        }

        /// <summary>
        /// With -1 as the size, meshColors is never built, so CreateObject always falls back to the
        /// color1000 fill.
        /// </summary>
        public TileRendererFactory()
        {
            verticesInATile = -1;
        }

        void SetTileColors()
        {
            meshColors = new Color[4][];

            for (int squad = 0; squad < 4; ++squad)
            {
                meshColors[squad] = new Color[verticesInATile];

                for (int i = 0; i < verticesInATile; i++)
                {
                    if (squad == 0)
                    {
                        meshColors[squad][i] = new Color(1, 0, 0, 0);
                    }
                    else if (squad == 1)
                    {
                        meshColors[squad][i] = new Color(0, 1, 0, 0);
                    }
                    else if (squad == 2)
                    {
                        meshColors[squad][i] = new Color(0, 0, 1, 0);
                    }
                    else
                    {
                        meshColors[squad][i] = new Color(0, 0, 0, 1);
                    }
                }
            }
        }

        public void AddMesh(GameObject obj, Vector3[] vertices, int[] indices, Vector2[] uv, Color[] meshColor)
        {
            MeshFilter filter = obj.GetComponent<MeshFilter>();

            // The existing mesh is reused when there is one.
            Mesh mesh = filter.mesh ?? new Mesh();

            // Clearing first drops the old triangles, so the new vertex array is not checked
            // against stale indices.
            mesh.Clear();

            mesh.vertices = vertices;
            mesh.triangles = indices;
            mesh.uv = uv;
            mesh.colors = meshColor;
            filter.mesh = mesh;
        }

        public Renderer CreateObject(Transform parent, string name, Vector3[] vertices, int[] indices, Vector2[] uv, Material mat, int subquadIndex)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = Misc.Vector3zero;
            obj.transform.localScale = Misc.Vector3one;
            obj.transform.localRotation = Misc.QuaternionZero;
            
            Color[] colorsToUse;

            // Change color if the length of the vertices (a tile), it is not the same as the one our meshColors is aiming
            if (vertices.Length != verticesInATile)
            {
                // A vertex count that does not match the ring size has no shared colour array, so
                // a new array filled with color1000 is made.
                colorsToUse = new Color[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                    colorsToUse[i] = color1000;
            }
            else
            {
                colorsToUse = meshColors[subquadIndex];
            }

            // The MeshFilter must be added before AddMesh, because AddMesh fetches it with
            // GetComponent.
            obj.AddComponent<MeshFilter>();
            AddMesh(obj, vertices, indices, uv, colorsToUse);

            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            
            return renderer;
        }
    }
}
