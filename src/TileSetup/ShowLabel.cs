/*
 * Adds a named label at a location resolved through the lat/lon base, then asks the camera
 * operator, if there is one, to set the camera; it finishes at once. Parse takes "loc as name" to
 * label the location with that name, and otherwise uses the location text itself as the name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class ShowLabel : ICameraCommand
    {

	private readonly string labelName;
	private readonly string latlon;
	
	public static ShowLabel Parse(List<string> args) {
	    if (args.Count == 0)
		return null;
	    string alias = args.Count >= 3 && args [1] == "as" ? args [2] : args [0];
	    string loc = args [0];
	    return new ShowLabel (alias, loc);
	}

	public ShowLabel (string alias, string latlon)
	{
	    this.labelName = alias;
	    this.latlon = latlon;
	}

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe)
	{
	    var loc = environment.latLonBase.GetLatLonFromString (latlon, true);
	    environment.latLonBase.AddLabel (labelName, loc);
	    environment.cameraOperator?.SetCamera (true);
	}

	public bool UpdateAndCheckIfFinished (float deltaTime)
	{
	    return true;
	}

	public override string ToString ()
	{
	    return string.Format ("[ShowLabel {0} as {1}]", latlon, labelName);
	}
    }
}
