// Stand-in for the WPM globe component WorldMapGlobe (namespace WPM). The globe is a sphere of radius
// 0.5 in its own transform's space (see Conversion). Rendering, tiles and their downloads are state
// only: nothing is drawn or fetched, so no tile load is ever running. Markers are child objects
// placed at their sphere points under the "Markers" layer object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WPM
{
    public class WorldMapGlobe : MonoBehaviour
    {
        /// One zoom level of the tile pyramid: 2^zoomLevel by 2^zoomLevel tiles.
        public class ZoomLevelInfo
        {
            public int zoomLevel;
            public GameObject tilesContainer;

            /// A number that differs for every tile of every zoom level: the tiles of the lower
            /// levels are counted first.
            public int GetTileHashCode(int x, int y)
            {
                return ((1 << (2 * zoomLevel)) - 1) / 3 + (y << zoomLevel) + x;
            }
        }

        static WorldMapGlobe _instance;

        /// The globe in the scene: set in Awake, else looked up.
        public static WorldMapGlobe instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<WorldMapGlobe>();
                return _instance;
            }
        }

        [SerializeField] Camera _mainCamera;

        /// The camera looking at the globe (the one with the GlobeCamera): the one set, else Camera.main.
        public Camera mainCamera
        {
            get { return _mainCamera != null ? _mainCamera : Camera.main; }
            set { _mainCamera = value; }
        }

        public bool allowUserRotation;
        public bool keepStraight;
        public Vector2 minLatlon = new Vector2(-90, -180);
        public Vector2 maxLatlon = new Vector2(90, 180);
        public bool constraintPositionEnabled;
        public Vector3 constraintPosition;
        public float constraintAngle;
        public int UniformZoomLevel = -1;
        public bool requestMapperCamShot;

        public bool showTiles = true;
        public bool monitorInactiveTiles;
        public bool shouldCheckTiles;
        public string tilesCachePath = "";
        public string tilesBundlePath = "";
        public string tilesCache = "";
        public bool downloadingTiles;

        /// Tiles being fetched now; nothing is fetched here.
        public int tileConcurrentLoads => 0;

        public string tilesStatus => string.Format("bundle {0}, cache {1}, downloading {2}, loads {3}",
            tilesBundlePath, tilesCache, downloadingTiles ? "on" : "off", tileConcurrentLoads);

        /// Cities GetCity can find (the globe's city database in WPM); empty unless filled.
        public List<City> cities = new List<City>();

        public GameObject markersLayer;

        WorldMapCalculator _calc;
        public WorldMapCalculator calc => _calc ?? (_calc = new WorldMapCalculator());

        void Awake()
        {
            _instance = this;
        }

        public void CheckMarkersLayer()
        {
            if (markersLayer != null) return;
            markersLayer = new GameObject("Markers");
            markersLayer.transform.SetParent(transform, false);
        }

        /// Places `marker` under the markers layer at `sphereLocation` (globe-local).
        public void AddMarker(GameObject marker, Vector3 sphereLocation)
        {
            CheckMarkersLayer();
            marker.transform.SetParent(markersLayer.transform, false);
            marker.transform.localPosition = sphereLocation;
        }

        /// Drops the shown tiles so they are built again; `onReset` runs when that is done.
        public void ResetTiles(Action onReset = null)
        {
            shouldCheckTiles = true;
            onReset?.Invoke();
        }

        public void LoadCache(string cache)
        {
            tilesCache = cache;
            shouldCheckTiles = true;
        }

        public void CheckTilesNextUpdate()
        {
            shouldCheckTiles = true;
        }

        public void ToggleDownloadingTiles(bool enabled)
        {
            downloadingTiles = enabled;
        }

        /// A city by its country's and its own name (case is ignored), or null.
        public City GetCity(string countryName, string cityName)
        {
            return cities.Find(c => string.Equals(c.country, countryName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(c.name, cityName, StringComparison.OrdinalIgnoreCase));
        }

        /// The globe-local point at the centre of mainCamera's view: where its forward ray meets the
        /// sphere, or the point under the camera when the ray misses.
        public Vector3 GetCurrentMapLocation()
        {
            Transform cam = mainCamera.transform;
            Vector3 centre = transform.position;
            float radius = 0.5f * transform.lossyScale.x;
            Vector3 toCam = cam.position - centre;
            Vector3 forward = cam.forward;
            float b = Vector3.Dot(forward, toCam);
            float disc = b * b - (toCam.sqrMagnitude - radius * radius);
            Vector3 hit = disc >= 0 ? cam.position + forward * (-b - Mathf.Sqrt(disc))
                                    : centre + toCam.normalized * radius;
            return transform.InverseTransformPoint(hit);
        }
    }

    /// A city of the globe's database.
    public class City
    {
        public string name;
        public string country;
        public Vector2 latlon;
    }
}
