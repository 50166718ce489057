/*
 * Builds a route definition from duration and camera text and stores it on the environment as the
 * current route, where TravelRoute reads it later; it finishes at once. For example, hours "2",
 * minutes "30" and cameras "cam:a" give "path:route duration:2,30 cam:a".
 */
using System;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class TravelDefinition : ICameraCommand
    {

	Environment.RouteDefinition route;

	public TravelDefinition(string hours, string minutes, string name, string cameras, bool backwards) {
	    route = new Environment.RouteDefinition ("path:route duration:" + hours + "," + minutes + " " + cameras, name, backwards);
	}

	public override string ToString()
	{
	    return route.ToString();
	}

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe)
	{
	    environment.route = route;
	}

	public bool UpdateAndCheckIfFinished (float deltaTime)
	{
	    return true;
	}
    }
}
