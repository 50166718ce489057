/*
 * Draws a path on the globe from one of two sources. ParseShowRoute looks up a scene object by
 * name with a MapPath component and takes its settings. It also accepts an optional "as name" and
 * "reversed" and applies trailing "key:value" symbols to those settings. ParseShowPath takes a
 * name followed by location strings. Execute first hides any path already shown under the same
 * name, then draws the new one and finishes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WPM;

using System.Linq;

namespace TileSetup
{
    public class ShowPath : ICameraCommand
    {
	private readonly string pathName;

	public static ShowPath ParseShowRoute(List<string> symbols) {
	    if (symbols.Count == 0)
		return null;

	    var useName = symbols.Count >= 3 && symbols [1] == "as";
	    var reversed = symbols.Count >= 4 && symbols [3] == "reversed";

	    string showAs = useName ? symbols [2] : symbols [0];
	    string routeArg = symbols [0];

	    var obj = GameObject.Find (routeArg);
	    if (obj == null) {
		Debug.LogError ("invalid mappath object name: " + routeArg);
		return null;
	    }
	    var mappath = obj.GetComponent<MapPath> ();
	    if (mappath == null) {
		Debug.LogError ("invalid mappath object name: " + routeArg);
		return null;
	    }
	    LineSettings settings = mappath.settings;
	    // Settings symbols begin after the recognised prefix: index 4 after "x as y reversed", 3
	    // after "x as y" and 1 otherwise. Each is expected in "key:value" form.
	    for (int i = reversed ? 4 : useName ? 3 : 1; i < symbols.Count; i++) {
		var elements = symbols [i].Split (':');
		var key = elements [0];
		var value = elements [1];
		settings.Parse (key, value);
	    }
	    return new ShowPath (showAs, mappath, settings, reversed);
	}

	public static ShowPath ParseShowPath(List<string> symbols) {
	    // Skip is deferred, so the location strings are read from the symbols list only when
	    // Execute enumerates them.
	    return new ShowPath (symbols[0], symbols.Skip(1));
	}
	
	MapPath mapPath;

	LineSettings settings;

	readonly bool reversed;

	IEnumerable<string> latlons;

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe)
	{
	    environment.HidePath (pathName);

	    if (latlons != null) {
		// Literal points are drawn with default LineSettings and never reversed.
		environment.ShowPath (pathName, latlons.Select(s => (LatLon)environment.latLonBase.GetLatLonFromString (s, true)).ToArray(), new LineSettings(), false);
	    }
	    else {
		var path = environment.ShowPath (pathName, mapPath.GetLatLonPositions (), settings, reversed);
		// Only child labels flagged showWithRoute are attached; they appear immediately when the
		// line's duration is 0.
		foreach (var label in mapPath.GetComponentsInChildren<MapPathLabel>()) {
		    var labelSettings = label.settings;
		    if (labelSettings.showWithRoute) {
			label.mapPath = mapPath;
			labelSettings.attachedToPath = pathName;
			labelSettings.immediate = settings.duration == 0;
			environment.ShowPathDescription (pathName, label.name, label, labelSettings, path);
		    }
		}

	    }

	}

	public override string ToString ()
	{
	    return string.Format ("[ShowPath {0}]", pathName);
	}

	public bool UpdateAndCheckIfFinished (float deltaTime)
	{
	    return true;
	}

	public ShowPath(string pathName, MapPath mapPath, LineSettings settings, bool reversed) {
	    this.pathName = pathName;
	    this.mapPath = mapPath;
	    this.settings = settings;
	    this.reversed = reversed;
	}

	public ShowPath(string pathName, IEnumerable<string> latlons) {
	    this.pathName = pathName;
	    this.latlons = latlons;
	}
    }
}
