/*
 * Runs a map-tile download session from story scripts. Start sets up the UI and the ink parser,
 * points the globe's tile cache at a folder chosen per platform, and starts building the lat/lon
 * base while the globe resets its tiles. Two flags, set by those two tasks, gate ExecuteCommands.
 * ExecuteCommands parses every selected .ink file and runs each story's commands one after
 * another, polling each until it finishes, with a fixed delay between them. An optional intro
 * first switches to a fixed tile bundle and plays a timeline on the camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using WPM;

namespace TileSetup
{
    public class TileDownloader : MonoBehaviour
    {
        public Text storyName;
        public Text currentBundleLocation;
        public Text currentCommand;
        public Text visibleWidgets;

        /// <summary>
        /// Seconds waited after each command finishes, before the next one starts.
        /// </summary>
        public float delay = 3;
        public bool playIntro;

        [Tooltip ("Stories that match this regex will be treated as meta")]
        public string metaRegex = "meeting|credits";

        [Tooltip ("Use Build All Bundles context menu option to build")]
        [Space]
        public string[] bundlesToBuild;

        public string inkDirectory;

        [Tooltip ("Ignores files that match given regex")]
        public string ignoreRegex;

        [Tooltip ("If empty, will start from the beginning")]
        public string startFrom;

        [Tooltip ("If empty, then Assets/Bundles is used")]
        public string destinationFolders = @"D:\p4\fernweh-maptiles";
        /// <summary>
        /// Appends a sub-folder chosen by platform and orientation: iOS landscape uses "iPad", iOS
        /// portrait "iPhone", Android portrait "AndroidPhone", Android landscape "AndroidTablet".
        /// Desktop uses "PC", and anything else uses the platform's name. The iOS and Android
        /// checks come before the desktop flag.
        /// </summary>
        public string destinationFolder
        {
            get
            {
                if (WanderlustPlatform.currentPlatform == Platform.iOS && !WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "iPad");
                } else if (WanderlustPlatform.currentPlatform == Platform.iOS && WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "iPhone");
                } else if (WanderlustPlatform.currentPlatform == Platform.Android && WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "AndroidPhone");
                } else if (WanderlustPlatform.currentPlatform == Platform.Android && !WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "AndroidTablet");
                } else if (WanderlustPlatform.desktop) {
                    return System.IO.Path.Combine(destinationFolders, "PC");
                } else {
                    return System.IO.Path.Combine(destinationFolders, WanderlustPlatform.currentPlatform.ToString());
                }
            }
        }

        /// <summary>
        /// Returns a second folder only on Android: the tablet maps to the PC folder and the phone
        /// to the iPhone folder. On every other platform it is null.
        /// </summary>
        public string extraFolder {
            get {
                if (WanderlustPlatform.currentPlatform == Platform.Android && !WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "PC");
                }
                if (WanderlustPlatform.currentPlatform == Platform.Android && WanderlustPlatform.vertical) {
                    return System.IO.Path.Combine(destinationFolders, "iPhone");
                }
                return null;
            }
        }


        public string additionalCommandsFile;

        public Environment settings_horizontal;
        public Environment settings_vertical;
        /// <summary>
        /// Read on every access, so it always follows the current orientation flag; scaler below
        /// works the same way.
        /// </summary>
        public Environment settings {
            get {
                return WanderlustPlatform.vertical ? settings_vertical : settings_horizontal;
            }
        }

        public DeviceScaler scaler_horizontal;
        public DeviceScaler scaler_vertical;
        public DeviceScaler scaler {
            get {
                return WanderlustPlatform.vertical ? scaler_vertical : scaler_horizontal;
            }
        }

        public GlobeCamera globeCamera;
        public WorldMapGlobe globe;

        [Tooltip ("Use Build Selected Bundle context menu option to build")]
        [Space]
        public string bundleToBuild = "maptiles/mybundle";

        public float cameraFovMultiplier = 1;

        List<ParsedCommands> parsedCommands;

        List<ICameraCommand> executedCommands;

        InkParser parser;
        InkPreprocessor preprocessor;

        /// <summary>
        /// The preprocessor is built before the parser, which takes it. The cache and bundle paths
        /// are set before ResetTiles so the reset uses them. InitLatLonBase and the tile reset run
        /// at the same time, and each sets its own readiness flag.
        /// </summary>
        private void Start()
        {
            scaler_horizontal.gameObject.SetActive(!WanderlustPlatform.vertical);
            scaler_vertical.gameObject.SetActive(WanderlustPlatform.vertical);

            storyName.text = "Loading...";
            currentCommand.text = string.Empty;
            currentBundleLocation.text = string.Empty;
            visibleWidgets.text = string.Empty;
            preprocessor = new InkPreprocessor();
            parser = new InkParser(preprocessor);

            LoadStoryScenes();

            globe.monitorInactiveTiles = false;
            globe.tilesCachePath = destinationFolder;
            globe.tilesBundlePath = bundleToBuild;
            globeCamera.mapFovMult = scaler.currentSettings.mapFovMultiplier;
            scaler.Refresh();
            StartCoroutine(InitLatLonBase());

            globe.ResetTiles(GlobeReady);

            if (playIntro) {
                StartCoroutine(DoIntroAndCommands());
            } else {
                StartCoroutine(ExecuteCommands());
            }
        }

        void Update() {
            // Argument {0} is the bundle path and {1} the number of concurrent tile loads.
            currentBundleLocation.text = string.Format("Downloading {1} tiles to {0}", globe.tilesBundlePath, globe.tileConcurrentLoads);
        }

	/// <summary>
	/// Switches to the "maptiles/meeting" bundle through a UICommand and polls it each frame. It
	/// then lets the animator drive the camera until the PlayableDirector reaches its duration.
	/// ExecuteCommands, started afterwards, still waits for the lat/lon base itself.
	/// </summary>
	IEnumerator DoIntroAndCommands() {
	    while(!globeReady) { yield return null;}
	    var changeBundle = new UICommand("maptiles/meeting");
            changeBundle.Execute(settings, globeCamera, globe);
            while (!changeBundle.UpdateAndCheckIfFinished(Time.deltaTime)) {
                yield return null;
            }
            storyName.text = "Intro animation";
            globeCamera.useAnimator = true;
            var director = globeCamera.GetComponent<PlayableDirector>();
            director.Play();
            while(director.time < director.duration) {yield return null;}
            globeCamera.useAnimator = false;
            StartCoroutine(ExecuteCommands());
	}

        /// <summary>
        /// SkipWhile drops files until one equals startFrom exactly, as the full path returned by
        /// GetFiles, so a startFrom that matches no file leaves the list empty. The additional
        /// commands file is appended after the ignoreRegex filter and is never filtered. The
        /// preprocessor runs over the whole list before any file is parsed.
        /// </summary>
        void GetCommands()
        {
            parsedCommands = new List<ParsedCommands>();
            var files = Directory.GetFiles(inkDirectory, "*.ink", SearchOption.AllDirectories)
            .SkipWhile(f => {
                return !string.IsNullOrEmpty(startFrom) && f != startFrom;
            }).Where(f => string.IsNullOrEmpty(ignoreRegex) || !Regex.IsMatch(f, ignoreRegex))
            .ToList();
            if (!string.IsNullOrEmpty(additionalCommandsFile)) {
                files.Add(additionalCommandsFile);
            }
            preprocessor.PreProcessFiles(files);
            var total = 0;
            foreach (var file in files)
            {
                var parsed = parser.Parse(file);
                total += parsed.commands.Count;
                parsedCommands.Add(parsed);
            }
            Debug.LogFormat("Parsed {0} commands", total);
        }

        private void LoadStoryScenes()
        {
        }

        /// <summary>
        /// Builds the lat/lon base from the environment's paths plus every MapPathLabel in the
        /// scene, keyed by object name, then sets the flag that ExecuteCommands waits on.
        /// </summary>
        IEnumerator InitLatLonBase()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            settings.latLonBase = new LatLonBase(settings.paths);

            foreach (var label in FindObjectsOfType<MapPathLabel>())
            {
                settings.latLonBase.AddLatLon(label.name, label.GetLatLon());
            }
            latLonBaseReady = true;
        }

        bool globeReady;
        bool latLonBaseReady;
        /// <summary>
        /// Callback for globe.ResetTiles: turns tile downloading on and releases the coroutines
        /// waiting on globeReady.
        /// </summary>
        void GlobeReady()
        {
            globe.ToggleDownloadingTiles(true);
            globeReady = true;
        }

        /// <summary>
        /// A story whose name matches metaRegex gets the meta viewport, camera centre offset and
        /// FOV-fit flag; any other story gets the standard ones. An empty metaRegex matches every
        /// name.
        /// </summary>
        void ApplyStoryLayoutSettings(string storyName) {
            var meta = Regex.IsMatch(storyName, metaRegex);
            globeCamera.GetComponent<Camera>().rect = meta ? settings.metaViewport : settings.standardViewport;
            settings.camCenterOffset = meta ? settings.metaCamCenterOffset : settings.standardCamCenterOffset;

            scaler.fitCameraFovToAspectRatio = meta ? settings.metaFitCameraFovToAspectRatio : settings.standardFitCameraFovToAspectRatio;

            if (settings.cameraOperator != null)
                settings.cameraOperator.isInMetaLayout = meta;
        }

        IEnumerator ExecuteCommands()
        {
            while(!globeReady || !latLonBaseReady) { yield return null; }
            GetCommands();
            // One WaitForSeconds instance is reused for every pause between commands.
            WaitForSeconds wait = new WaitForSeconds(delay);
            this.executedCommands = new List<ICameraCommand>();

            foreach (ParsedCommands story in parsedCommands)
            {
                ApplyStoryLayoutSettings(story.storyName);
                storyName.text = story.storyName;
                

                foreach (var command in story.commands)
                {
                    Debug.LogFormat("Executing {0}", command);
                    currentCommand.text = command.ToString ();
                    command.Execute(settings, globeCamera, globe);
                    // Holding Space leaves this loop even when the command has not reported
                    // completion.
                    while (!command.UpdateAndCheckIfFinished(Time.deltaTime) && !Input.GetKey (KeyCode.Space)) {
                        yield return null;
                    }
                    yield return wait;
                }
            }
            Debug.Log("Done!");
            storyName.text = "Done!";
            yield break;
        }

        /// <summary>
        /// Builds a debug line listing the widget positions for each path, followed by the single
        /// widgets.
        /// </summary>
        void UpdateVisibleWidgets() {
            var result = "";
            foreach (var kv in settings.latLonBase.widgetsInPaths) {
                result += string.Format ("{0}: <{1}> | ", kv.Key, string.Join(", ", kv.Value.Select(latlon => latlon.ToStringPrecise()).ToArray()));
            }
            foreach (var kv in settings.latLonBase.singleWidgets) {
                result += string.Format ("<{0}> |", kv);
            }
            visibleWidgets.text = result;
        }
    }
}
