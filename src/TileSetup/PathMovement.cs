/*
 * Plays a timed move along a named path as a camera command. Parse turns "key:value" symbols into
 * fields and hooks the tween events through Init. Execute takes over the camera from the
 * environment, registers this object as the active movement and calls Reinit. Reinit resolves the
 * path, its start and end fractions and the camera keys, then starts a tween. Each tween step goes
 * to OnChange, which moves the player location and blends camera presets between the two keys
 * around the current position. OnComplete hands camera control back; UpdateAndCheckIfFinished
 * reports the end a few calls later.
 */
using System.Collections.Generic;
using UnityEngine;
using WPM;

using System.Linq;
using System.Globalization;

namespace TileSetup {
    public class PathMovement : ICameraCommand {
	public float speed = 1f; // in km/s
	public string pathId;
	public bool backwards;

	public PathDesc path;

	/// <summary>
	/// End fraction of the path in 0..1. It defaults to the whole path and is replaced in Reinit
	/// when toString is set.
	/// </summary>
	public float to = 1f;
	public string fromString;
	public float from;

	public string toString;

	/// <summary>
	/// Current fraction along the path. OnChange updates it on each tween step, and both
	/// SetFollowingCamera and the finish test read it.
	/// </summary>
	public float currentPos = 0f;

	GlobeCamera globeCam;
	WorldMapGlobe globe;
	Environment environment;

	bool completed = false;

	public string debug_key1;
	public string debug_key2;

	/// <summary>
	/// Distance covered so far, in the units of path.length; with length 8000 and currentPos 0.25
	/// this gives 2000.
	/// </summary>
	public float CurrentDist { get { return path.length * currentPos; } }

        /// <summary>
        /// Camera keys keyed by path fraction t. InitCamParams sorts them so that
        /// SetFollowingCamera can scan neighbouring pairs.
        /// </summary>
        public List<CameraKey> camParams = new List<CameraKey>();

        FloatTween posTween = new FloatTween();

	/// <summary>
	/// Each symbol is split on ':' and its first word, trimmed and lowercased, picks the field to
	/// set; unknown keys are ignored. Init is called here, so an instance made without Parse gets
	/// no tween callbacks until Init is called.
	/// </summary>
	public static PathMovement Parse(List<string> symbols) {
	    var result = new PathMovement();
	    for (int i = 0; i < symbols.Count; i++) {
		var words = symbols[i].Split (':');
		string arg = words [0].Trim ().ToLower ();
		ParseArg (result, arg, words, symbols[i]);
	    }
	    result.Init ();
	    return result;
	}

	public static void ParseArg(PathMovement movement, string arg, string[] args, string word) {
	    if (arg == "path") {
		movement.pathId = args [1];
	    }
	    else if (arg == "path-backwards") {
		movement.pathId = args [1];
		movement.backwards = true;
	    }
	    else if (arg == "speed") {
		// On failure TryParse writes 0 to speed, so the value is put back to 1 here.
		if (!(float.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out movement.speed))) {
		    movement.speed = 1.0f;
		}
	    }
	    else if (arg == "from") {
		// Drops the first five characters ("from:") of the raw symbol, so any further colons in
		// the location text are kept, e.g. "from:48.1,11.5" gives "48.1,11.5".
		movement.fromString = word.Substring(5); //remove ":from" token from command
	    }
	    else if (arg == "to") {
		movement.toString = word.Substring(3); //remove ":to" token from command
	    }
	    else if (arg == "cam") {
		// One preset gives a single key at t = 0, which holds for the whole path; two presets give
		// keys at 0 and 1 that are blended end to end; any other count adds nothing.
		if (args.Length == 2) {
		    var key = new CameraKey(){t = 0f, camparams = GlobeCamera.GetPreset(args[1])};
		    movement.camParams.Add(key);
		}
		else if (args.Length == 3) {
		    var key = new CameraKey(){t = 0f, camparams = GlobeCamera.GetPreset(args[1])};
		    movement.camParams.Add(key);
		    key = new CameraKey(){t = 1f, camparams = GlobeCamera.GetPreset(args[2])};
		    movement.camParams.Add(key);
		}
	    }
	    else if (arg == "camkey") {
		if (args.Length >= 3) {
		    var loc = args[1];
		    var preset = args[2];

		    // t = -1 marks a key whose fraction is resolved later from its location, in
		    // InitCamParams once the path is known.
		    var key = new CameraKey(){t = -1, loc = loc, camparams = GlobeCamera.GetPreset(preset)};
		    movement.camParams.Add(key);
		}
	    }
	}

	/// <summary>
	/// speed / (length / 1000) is the fraction of the path covered per unit of time. With length
	/// 10000, speed 2 and to = 1, this returns 1 - 0.2 = 0.8.
	/// </summary>
	public float GetPathFinishFraction()
	{
	    return to - (speed/(path.length/1000f));
	}

        public void Init() {
            posTween.OnChange += OnChange;
            posTween.OnComplete += OnComplete;
        }

        /// <summary>
        /// Needs environment to be set, so it runs from Execute. A missing pathId or an unknown
        /// path completes the command at once, and the runner then moves on.
        /// </summary>
        public void Reinit() {
            if (string.IsNullOrEmpty(pathId)) {
                Debug.LogErrorFormat("Path {0} not initialized!", pathId);
                OnComplete();
                return;
            }
            if (backwards) {
                path = environment.GetPathBackwards(pathId);
            } else {
                environment.paths.TryGetValue(pathId, out path);
            }
            if (path == null) {
                Debug.LogErrorFormat("Path {0} not found!", pathId);
                OnComplete();
                return;
            }

            if (!string.IsNullOrEmpty(fromString)) {
                from = path.GetFractionOfPath(environment.latLonBase.GetLatLonFromString(fromString, true));
            }
            if (!string.IsNullOrEmpty(toString)) {
                to = path.GetFractionOfPath(environment.latLonBase.GetLatLonFromString(toString, true));
            }
            // Stops any earlier tween and resets the post-completion counter, so a second Reinit
            // starts again cleanly.
            posTween.Stop();
            framesSinceCompleted = 0;
            // Duration is the distance in thousands of path units divided by speed. For example,
            // from 0.2, to 0.7, length 6000 and speed 1.5 give (0.5 * 6) / 1.5 = 2.
            var time = ((to - from) * path.length / 1000f) / speed;
            if (from < to) {
                posTween.Tween(from, to, time, environment.movementCurve);
                currentPos = from;
                InitCamParams();
            } else {
                // When the start is at or past the end, nothing is tweened: the position jumps to
                // `to` and the command completes at once.
                OnChange(to);
                OnComplete();
            }

        }

        void InitCamParams() {
            for (int i = 0; i < camParams.Count; i++) {
                var key = camParams[i];
                // Only keys still marked negative are resolved from their location. Keys resolved
                // by an earlier Reinit keep their fraction.
                if (key.t < 0) {
                    key.t = path.GetFractionOfPath(environment.latLonBase.GetLatLonFromString(key.loc, true));
                }
                camParams[i] = key;
            }
            // Sorting by t lets SetFollowingCamera find the bracketing pair by scanning adjacent
            // keys.
            camParams = camParams.OrderBy(v => v.t).ToList();
        }

        /// <summary>
        /// The tween is advanced by deltaTime scaled by the environment's travel time scale. After
        /// completion the method returns true only on the fourth further call, which leaves a few
        /// frames before the runner moves on.
        /// </summary>
        public bool UpdateAndCheckIfFinished(float deltaTime) {
            if (posTween.tweening) {
                posTween.Loop(deltaTime * environment.travelTimeScale);
            }
            if (completed) {
                framesSinceCompleted++;
                return framesSinceCompleted > 3;
            }
            if (currentPos >= to) {
                OnComplete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored after completion. The first call only counts delayLocChange down from 1, so the
        /// camera and player start following from the second tween step.
        /// </summary>
        void OnChange(float t) {
            if (completed) {
                return;
            }
            var target = path.GetPositionOnPath(t);
            this.currentPos = t;

            if (delayLocChange == 0) {
                SetFollowingCamera();
                if (path.settings.arcElevation > 0) {
                    var sphereFrom = Conversion.GetSpherePointFromLatLon(path.GetPositionOnPath(from));
                    var sphereTo = Conversion.GetSpherePointFromLatLon(path.GetPositionOnPath(to));

                    var startElevation = sphereFrom.magnitude;
                    var endElevation = sphereTo.magnitude;
                    // sin(t·π) is 0 at both ends and 1 at t = 0.5, so with arcElevation 0.1 the
                    // point is raised by 10% at mid-path.
                    var currentSegmentElevation = Mathf.Sin(t * Mathf.PI) * path.settings.arcElevation;
                    var currentEndElevation = Mathf.Lerp(startElevation, endElevation, t);
                    var targetPosition = Vector3.Lerp(sphereFrom, sphereTo, t).normalized * currentEndElevation * (1 + currentSegmentElevation);

                }
                environment.latLonBase.playerLocation = target;
                return;
            }
            delayLocChange--;
        }

        /// <summary>
        /// With a single key its preset is applied as is. With more keys, the pair with firstKey.t
        /// ≤ currentPos ≤ secondKey.t is blended: keys at 0.2 and 0.6 with currentPos 0.3 give
        /// currentT 0.25. If no pair brackets the position, the camera is left alone.
        /// </summary>
        void SetFollowingCamera() {
            if (camParams.Count == 1) {
                var key = camParams[0];
                globeCam.SetParameters(key.camparams, true, true);
                return;
            } else if (camParams.Count > 1) {
                for (int i = 0; i < camParams.Count - 1; i++) {
                    var firstKey = camParams[i];
                    var secondKey = camParams[i+1];
                    // The names of the last pair examined are kept in the public debug fields.
                    debug_key1 = firstKey.camparams != null ? firstKey.camparams.name : "";
                    debug_key2 = secondKey.camparams != null ? secondKey.camparams.name : "";
                    if (currentPos >= firstKey.t && currentPos <= secondKey.t) {
                        var currentT = (currentPos - firstKey.t)/(secondKey.t - firstKey.t);
                        var parameters = NewGlobeCameraParams.Lerp(firstKey.camparams, secondKey.camparams, currentT);
                        globeCam.SetParameters(parameters, true, true);
                        return;
                    }
                }
            }
        }

        private int delayLocChange = 1;

        int framesSinceCompleted;

        /// <summary>
        /// Runs at most once: it gives camera control back to the environment and clears the active
        /// movement.
        /// </summary>
        void OnComplete()
        {
            if (completed) {
                return;
            }
            environment.autoCameraManagement = true;
            environment.latLonBase.movement = null;
            completed = true;
        }

	public override string ToString()
	{
	    return string.Format("[PathMovement {0}]", pathId);
	}

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe) {
	    this.environment = environment;
	    this.globeCam = camera;
	    this.globe = globe;

	    // Camera management is turned off and this object registered before Reinit, because Reinit
	    // may complete at once and OnComplete reverses both.
	    environment.autoCameraManagement = false;
	    environment.latLonBase.movement = this;
	    Reinit();
	}
    }
}
