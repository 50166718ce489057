/*
 * Plays a route that a TravelDefinition has already set on the environment. Execute builds its
 * sub-commands from environment.route at that moment, then runs them in order: show the route as
 * "route", reversed when backwards; start the path movement; set the player to "@from"; apply the
 * from/to change; set the player again. The command finishes when the movement does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WPM;
using System.Linq;

namespace TileSetup
{
    public class TravelRoute : ICameraCommand
    {
	ShowPath showRoute;
	PathMovement movement;
	ChangeMove change;
	PlayerLocation playerLocation;

	readonly string speed;
	readonly string from;
	readonly string to;
	public TravelRoute(string speed, string from, string to) {
	    this.speed = speed;
	    this.from = from;
	    this.to = to;
	}

	public TravelRoute(string from, string to) {
	    this.speed = "1";
	    this.from = from;
	    this.to = to;
	}

	void AddCommands(Environment environment) {
	    if (!string.IsNullOrEmpty (environment.route.name)) {
		var showRouteOptions = new List<string> { environment.route.name, "as", "route" };
		if (environment.route.backwards)
		    showRouteOptions.Add ("reversed");
		this.showRoute = ShowPath.ParseShowRoute (showRouteOptions);
	    }

	    // With route data "path:route duration:2,30 cam:a" and speed "2", the symbols are
	    // "path:route", "duration:2,30", "cam:a", "speed:2" and "no-init".
	    this.movement = PathMovement.Parse (
		(environment.route.data + " speed:" + speed + " no-init")
		.Split (' ').ToList());
	    var options = new List<string> ();
	    // From/to options are passed only when they differ from the full-path defaults of "0" and
	    // "1".
	    if (from != "0")
		options.Add (string.Format ("from:{0}", from));
	    if (to != "1")
		options.Add (string.Format ("to:{0}", to));
	    this.change = ChangeMove.Parse (options);
	    this.playerLocation = PlayerLocation.Parse (new List<string> { "@from" });
	}

	public override string ToString ()
	{
	    return string.Format ("[TravelRoute from {0} to {1}, speed = {2}]", from, to, speed);
	}

	public void Execute (Environment environment, GlobeCamera camera, WorldMapGlobe globe)
	{
	    AddCommands (environment);
	    if (showRoute != null)
		showRoute.Execute (environment, camera, globe);
	    movement.Execute (environment, camera, globe);
	    playerLocation.Execute (environment, camera, globe);
	    change.Execute (environment, camera, globe);
	    playerLocation.Execute (environment, camera, globe);
	}

	public bool UpdateAndCheckIfFinished (float deltaTime)
	{
	    return movement.UpdateAndCheckIfFinished (deltaTime);
	}
    }
}
