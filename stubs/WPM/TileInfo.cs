// Stand-in for the WPM globe's TileInfo and TILE_LOAD_STATUS (namespace WPM): the state of one
// terrain tile that the project's TileFactory builds. Nothing is drawn or fetched here.
using UnityEngine;

namespace WPM
{
    public enum TILE_LOAD_STATUS { Inactive, Loaded }

    public class TileInfo
    {
        public int zoomLevel;
        public int subquadIndex;
        public TileInfo parent;
        /// Corners as Vector2(lat, lon); [0] is the top left.
        public Vector2[] latlons = new Vector2[4];
        public GameObject gameObject;
        public Renderer renderer;
        public Material normalMat, transMat;
        public Texture2D texture;
        public Vector4 worldTextureCoords;
        public TILE_LOAD_STATUS loadStatus;
        public GameObject placeholderImage;

        public void SetName(int vertexCount)
        {
            gameObject.name = "Tile z" + zoomLevel + " q" + subquadIndex + " v" + vertexCount;
        }

        public void ClearPlaceholderImage()
        {
            if (placeholderImage != null) Object.Destroy(placeholderImage);
            placeholderImage = null;
        }
    }
}
