/*
 * Sets the player's location on the globe and finishes at once. Parse returns null for no symbols.
 * "none" or "." give a command with no location, which leaves the current player location as it
 * is. Any other first symbol is resolved through the lat/lon base when Execute runs.
 */
using System.Collections.Generic;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class PlayerLocation : ICameraCommand
    {

	private readonly string newLocation;

	public static PlayerLocation Parse(List<string> symbols) {
	    if (symbols.Count == 0)
		return null;
	    if (symbols [0] == "none" || symbols [0] == ".")
		return new PlayerLocation (null);
	    return new PlayerLocation (symbols [0]);
	}

	public PlayerLocation (string newLocation)
	{
	    this.newLocation = newLocation;
	}

	public override string ToString ()
	{
	    return string.Format ("[PlayerLocation {0}]", newLocation);
	}

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe)
	{
	    if (!string.IsNullOrEmpty (newLocation)) {
		var loc = environment.latLonBase.GetLatLonFromString (newLocation, true);
		environment.latLonBase.playerLocation = loc;
	    }
	}

	public bool UpdateAndCheckIfFinished (float deltaTime)
	{
	    return true;
	}
    }
}
