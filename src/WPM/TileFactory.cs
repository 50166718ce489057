/*
 * Builds one globe tile as a closed ring of sphere points around its latitude/longitude rectangle.
 * The constructor works out, once per zoom difference, the perimeter UVs and a triangle list that
 * every tile reuses. It then hands the ring's vertex count to a TileRendererFactory, which holds
 * the colour arrays for each quadrant. CreateTile picks or creates the parent container, the
 * materials and the texture rectangle, then has the renderer factory build a hidden mesh object.
 * UpdateMesh later rebuilds the geometry of an existing tile in place. GenerateTileVertices and
 * SetTileUVs must walk the perimeter in the same order so each vertex gets its matching UV.
 */
using UnityEngine;

namespace WPM
{
    /// <summary>
    /// Factory class to manage terrain tiles.
    /// </summary>
    public class TileFactory
    {
        public class Settings
        {
            /// <summary>
            /// Zoom levels below this get the normalMat material and are marked Loaded at creation;
            /// this level and higher ones get transMat.
            /// </summary>
            public int tileMinZoomLevel;
            public Material tileMatRef;
            public Texture2D currentEarthTexture;
            public WorldMapGlobe.ZoomLevelInfo[] zoomLevelsInfo;
            public Transform tilesRoot;
            public Material tileMatTransRef;


            public Settings(int tileMinZoomLevel, Material tileMatRef, Texture2D currentEarthTexture, WorldMapGlobe.ZoomLevelInfo[] zoomLevelsInfo, Transform tilesRoot, Material tileMatTransRef)
            {
                this.tileMinZoomLevel = tileMinZoomLevel;
                this.tileMatRef = tileMatRef;
                this.currentEarthTexture = currentEarthTexture;
                this.zoomLevelsInfo = zoomLevelsInfo;
                this.tilesRoot = tilesRoot;
                this.tileMatTransRef = tileMatTransRef;
            }
        }

        Settings settings;

        // Indices and uv can be reutilized across all tiles
        int[] tileIndices;
        Vector2[] tileUV;
        readonly int tileSideLength;
        /// <summary>
        /// Ring size: one vertex per side step, four sides, with no vertex repeated at the corners.
        /// </summary>
        readonly int verticesInATile;     // Also known as the perimeter of a tile

        TileRendererFactory rendererFactory;    // Manages the creation of tile's renderer and it's colors to use the same colors array across all tiles

        /// <summary>
        /// Creates a tilefactory object, which manages the creation of tiles and its rendererFactory
        /// </summary>
        /// <param name="settings"> Shared settings for all tiles </param>
        /// <param name="zoomDifference"> Tile side length is 2^zoomDifference; vertices in a tile are 4 * tile side length </param>
        public TileFactory(Settings settings, int zoomDifference)
        {
            this.settings = settings;
            // Example: zoomDifference 1 gives side 2 and an 8-vertex ring; zoomDifference 2 gives
            // side 4 and 16 vertices.
            tileSideLength = 1 << zoomDifference;
            verticesInATile = 4 * tileSideLength;
            
            SetTileUVs();
            SetTileIndices(zoomDifference);

            rendererFactory = new TileRendererFactory(verticesInATile);
        }
        /// <summary>
        /// Walks the unit square clockwise from the top-left (0,1), moving 1/side per vertex. It
        /// goes along the top edge with rising u, down the right edge, back along the bottom and up
        /// the left edge. The step after the last vertex would land on the start again, so that
        /// point is not stored.
        /// </summary>
        void SetTileUVs()
        {
            tileUV = new Vector2[verticesInATile];
            double u = 0;
            double v = 1;
            double inc = (double)1 / (tileSideLength);

            for(int i = 0; i < verticesInATile; i++)
            {
                tileUV[i] = new Vector2((float)u, (float)v);

                if (i < tileSideLength)
                {
                    u += inc;                    // up
                }
                else if (i < 2 * tileSideLength)
                {
                    v -= inc;                    // right
                }
                else if (i < 3 * tileSideLength)
                {
                    u -= inc;                    // down
                }
                else
                {
                    v += inc;                    // left
                }
            }
        }

        /// <summary>
        /// Triangulates the ring polygon in levels. Level 0 joins every run of three neighbouring
        /// vertices. Each later level joins every second vertex left by the one before, until the
        /// last level splits the four corners into two triangles.
        /// </summary>
        void SetTileIndices(int zoomDifference)
        {
            // Triangle count is the sum over levels of 2^(zoomDifference+1-level). For
            // zoomDifference 1 that is 4+2 = 6 triangles, or 18 indices.
            int sidesToTransform = (1 << (zoomDifference + 2)) - 2;     // 2^(zoomDiff + 2) - 2
            tileIndices = new int[3 * sidesToTransform];
            int index = 0;

            int length;
            for (int level = 0; level <= zoomDifference; level++)
            {
                length = 0;
                // The number of triangles halves at each level while their step (1 << level)
                // doubles. For zoomDifference 1: level 0 gives (0,1,2),(2,3,4),(4,5,6),(6,7,0);
                // level 1 gives (0,2,4),(4,6,0).
                for (int squad = 0; squad < (1 << (zoomDifference + 1 - level)); squad++)
                {
                    tileIndices[index++] = length;
                    tileIndices[index++] = length = (length + (1 << level));
                    // The modulo wraps the last triangle of each level back to vertex 0, which
                    // closes the ring.
                    tileIndices[index++] = length = (length + (1 << level)) % verticesInATile;
                }
            }
        }

        public void UpdateMesh(TileInfo ti, Vector2 latLonBR)
        {
            // A tile whose object was never created has no mesh to rebuild.
            if (ti.gameObject == null) return;

            // Reuses the shared indices and UVs and takes the colour array for subquadIndex, so
            // subquadIndex must lie in 0..3.
            rendererFactory.AddMesh(ti.gameObject, GenerateTileVertices(ti.latlons[0], latLonBR), tileIndices, tileUV, rendererFactory.meshColors[ti.subquadIndex]);
            ti.SetName(verticesInATile);
        }

        public void CreateTile(TileInfo ti, Vector2 latLonBR, string url, Texture2D texture)
        {
            WorldMapGlobe.ZoomLevelInfo zoomLevelInfo = settings.zoomLevelsInfo[ti.zoomLevel];

            Vector2 latLonTL = ti.latlons[0];
            GameObject tileParentGameObject;
            // Tiles with no parent go under one container per zoom level, which is created lazily
            // and stored in zoomLevelInfo; child tiles are nested under their parent's object.
            if (ti.parent == null) {
                tileParentGameObject = zoomLevelInfo.tilesContainer; // Every terrain tile of the same level is a subobject of "Tilesk"
                if (tileParentGameObject == null) {
                    tileParentGameObject = new GameObject("Tiles" + ti.zoomLevel);
                    tileParentGameObject.transform.SetParent(settings.tilesRoot, false);
                    zoomLevelInfo.tilesContainer = tileParentGameObject;
                }
            } else {
                tileParentGameObject = ti.parent.gameObject;
            }

            Vector3[] vertices = GenerateTileVertices(latLonTL, latLonBR);
            // Children share their parent's materials, so only the first tile of a family
            // instantiates copies of the reference materials.
            TileInfo mainTile = (ti.parent != null) ? ti.parent : ti;
            if (mainTile.normalMat == null)
            {
                mainTile.normalMat = Object.Instantiate(settings.tileMatRef);
                // DontSave keeps these runtime copies out of scene saving.
                mainTile.normalMat.hideFlags = HideFlags.DontSave;
            }
            if (mainTile.transMat == null)
            {
                mainTile.transMat = Object.Instantiate(settings.tileMatTransRef);
                mainTile.transMat.hideFlags = HideFlags.DontSave;
            }
            Material tileMatRef = ti.zoomLevel < settings.tileMinZoomLevel ? mainTile.normalMat : mainTile.transMat;

            // Maps longitude to x and latitude to y in 0..1. For example, lon 90 gives x
            // (90+180)/360 = 0.75 and lat 0 gives y 0.5.
            Vector2 texCoordTopLeft = new Vector2((latLonTL.y + 180f) / 360f, (latLonTL.x + 90f) / 180f);
            Vector2 texCoordBottomRight = new Vector2((latLonBR.y + 180f) / 360f, (latLonBR.x + 90f) / 180f);
            // Example: TL lon 170 gives x ≈ 0.97 and BR lon -170 gives x ≈ 0.03, so BR x is
            // clamped to 1 and the tile does not span the whole texture backwards.
            if (texCoordTopLeft.x > 0.5f && texCoordBottomRight.x < 0.5f)
            {
                // Detected discontinous tile because the left side are near the anti-clockwise limits (-180) while the right side is near 0. Adjust the texture coordinate.
                texCoordBottomRight.x = 1f; 
            }
            // Packed as (TL x, BR y, BR x, TL y).
            ti.worldTextureCoords = new Vector4(texCoordTopLeft.x, texCoordBottomRight.y, texCoordBottomRight.x, texCoordTopLeft.y);
            ti.ClearPlaceholderImage();

            // Tiles of this ZOOM will always show CacheIni Texture (which is set from CurrentEarthTexture)
            if (ti.zoomLevel < settings.tileMinZoomLevel)
            {
                ti.loadStatus = TILE_LOAD_STATUS.Loaded;
            }
            // Every tile starts with the current Earth texture, whatever its load status.
            ti.texture = settings.currentEarthTexture;

            ti.renderer = rendererFactory.CreateObject(tileParentGameObject.transform, "Tile", vertices, tileIndices, tileUV, tileMatRef, ti.subquadIndex);
            ti.gameObject = ti.renderer.gameObject;
            ti.SetName(vertices.Length);
            // The tile stays hidden until code elsewhere turns its renderer on.
            ti.renderer.enabled = false;
        }

        Vector3[] GenerateTileVertices(Vector2 latLonTL, Vector2 latLonBR)
        {
            // Unwraps a tile that crosses the antimeridian. For example, TL lon 170 and BR lon
            // -170 becomes BR lon 190, so the longitude steps stay continuous.
            if (latLonTL.y > 0 && latLonBR.y < 0)
            {
                latLonBR.y += 360;
            }
            double latIncrease = (latLonBR.x - latLonTL.x) / (tileSideLength);
            // This is TL minus BR, so for a west-to-east tile it is negative and the "startLon -=
            // lonIncrease" on the first edge moves east. With side 2, lons 170 and 190 give an
            // increase of -10.
            double lonIncrease = (latLonTL.y - latLonBR.y) / (tileSideLength);

            Vector3[] vertices = new Vector3[verticesInATile];
              double startLat = latLonTL.x, startLon = latLonTL.y;

            for (int i = 0; i < verticesInATile; i++)
            {
                // The third argument is 0, so every vertex is placed by latitude and longitude
                // alone, with no height.
                vertices[i] = Conversion.GetSpherePointFromLatLon(startLat, startLon, 0);

                if (i < tileSideLength)
                {
                    startLon -= lonIncrease;                    // left
                }
                else if (i < 2 * tileSideLength)
                {
                    startLat += latIncrease;                    // up
                }
                else if (i < 3 * tileSideLength)
                {
                    startLon += lonIncrease;                    // right
                }
                else
                {
                    startLat -= latIncrease;                    // down
                }
            }

            return vertices;
        }
    }
}
