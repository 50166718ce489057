/*
 * Feeds map points to tiles, runs a confirm/cancel popup and keeps map paths by name. The latlons
 * provider returns the visible widget positions plus the player location. Environment stores each
 * path as a PathDesc in a dictionary and caches reversed copies under a "_backwards" key. It
 * passes hides and labels on to the LatLonBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyMobile;
using UnityEngine;

namespace TileSetup
{
    public class TileSetupLatlonsProvider : ILatlonsProvider
    {
        private LatLonBase latLonBase;

        public TileSetupLatlonsProvider(LatLonBase latLonBase)
        {
            this.latLonBase = latLonBase;
        }

        public IList<Vector2> GetLatlons()
        {
            // A new list is built, and the player location is appended only when it is absent:
            // widgets [A, B] with player C give [A, B, C], with player A just [A, B].
            var latlons = new List<Vector2>(latLonBase.visibleWidgets);
            if (!latLonBase.visibleWidgets.Contains(latLonBase.playerLocation))
                latlons.Add(latLonBase.playerLocation);
            return latlons;
        }
    }

    public class ConfirmationPopup : MonoBehaviour
    {
        public UnityEngine.UI.Text header;

        private Action onConfirm, onCancel;

        public void Show(string header, Action onConfirm, Action onCancel)
        {
            this.header.text = header;
            this.onCancel = onCancel;
            this.onConfirm = onConfirm;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The popup hides before the callback runs, so a callback that calls Show again leaves the
        /// popup open with its new text.
        /// </summary>
        public void Confirm()
        {
            gameObject.SetActive(false);
            onConfirm?.Invoke();
        }

        public void Cancel()
        {
            gameObject.SetActive(false);
            onCancel?.Invoke();
        }

        /// <summary>
        /// Update only runs while the popup is active, so keys are read only while it is shown; if
        /// Enter and Escape go down in the same frame, both Confirm and Cancel run.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return)) Confirm();
            if (Input.GetKeyDown(KeyCode.Escape)) Cancel();
        }
    }

    public class Environment : MonoBehaviour
    {
        public struct RouteDefinition
        {
            public string data;
            public string name;
            public bool backwards;

            public RouteDefinition(string data, string name, bool backwards)
            {
                this.data = data;
                this.name = name;
                this.backwards = backwards;
            }

            public override string ToString()
            {
                return $"[RouteDefinition {name} <{data}> {backwards}";
            }
        }

        public WorldCameraOperator cameraOperator;
        public Rect metaViewport;
        public Rect standardViewport;
        public Vector2 camCenterOffset;
        public Vector2 standardCamCenterOffset;
        public Vector2 metaCamCenterOffset;
        public bool standardFitCameraFovToAspectRatio;
        public bool metaFitCameraFovToAspectRatio;
        public float travelTimeScale;
        public bool dontTryToDeleteOldTiles;
        public ConfirmationPopup confirmationPopup;

        [HideInInspector]
        public bool autoCameraManagement;

        public string bundlesVariant = "hd";
        public float cameraFovMultiplier = 1;

        public AnimationCurve movementCurve;

        public RouteDefinition route;

        public Dictionary<string, PathDesc> paths = new Dictionary<string, PathDesc>();

        public LatLonBase latLonBase;

        /// <summary>
        /// The reversed path is built once and cached under pathName plus "_backwards"; later calls
        /// return that copy even if the forward path was replaced. A pathName not in paths throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        public PathDesc GetPathBackwards(string pathName)
        {
            var back_pathName = pathName + "_backwards";
            if (paths.ContainsKey(back_pathName))
                return paths[back_pathName];
            var pathDesc = paths[pathName];
            var pathBackwardsDesc = new PathDesc(pathDesc.settings, pathDesc.latlons.Reverse().ToArray(), null);
            paths[back_pathName] = pathBackwardsDesc;
            return pathBackwardsDesc;
        }

        public void HidePath(string pathName)
        {
            if (paths.ContainsKey(pathName))
                paths.Remove(pathName);
            latLonBase.HidePath(pathName);
        }

        public PathDesc ShowPath(string name, LatLon[] array, LineSettings settings, bool reversed = false)
        {
            // Reversing makes a new array before it is stored, so the caller's array keeps its
            // order; an existing entry with the same name is overwritten.
            if (reversed)
                array = array.Reverse().ToArray();
            var pathDesc = new PathDesc(settings, array, null);
            paths[name] = pathDesc;
            return pathDesc;
        }

        public void ShowPathDescription(string pathName, string choiceGroupId, MapPathLabel label, DescSettings settings, PathDesc pathDesc)
        {
            // A one-point path at the label position, in the label's color, is added only the
            // first time a choiceGroupId appears; later labels in that group keep the first one.
            if (!paths.ContainsKey(choiceGroupId))
            {
                var path = new PathDesc(new LineSettings { color = label.color }, new LatLon[] { label.position.latlon },  null);
                paths.Add(choiceGroupId, path);
            }
            latLonBase.AddWidgetToPath(pathName, (Vector2)label.position.latlon);
        }
    }
}
