/*
 * Edits the player's current PathMovement in place from "param:value" tokens, then reinitialises
 * it, and counts as finished immediately. If there is no movement or no path, it does nothing.
 * Each token is first passed to PathMovement.ParseArg; "path" and "forward" then get extra
 * handling that moves the start fraction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class ChangeMove : ICameraCommand
    {
        public static ChangeMove Parse(List<string> symbols)
        {
            return new ChangeMove(symbols);
        }

        private List<string> changes;

        public void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe)
        {
        	
            var movement = environment.latLonBase.movement;
            if (movement==null || movement.path==null) return;
            
            // The loop starts at index 1, so changes[0] is never read. Before the first token is
            // handled, the start fraction is reset to the player's current position on the path,
            // unless that token is "no-recalc".
            for ( int i=1 ; i<changes.Count ; i++ ) {
            	var arg = changes[i].Split(':');
            	var param = arg[0].Trim().ToLower();
            	if ( i==1 && param != "no-recalc" ) {
            		movement.from = movement.path.GetFractionOfPath(environment.latLonBase.playerLocation);
            	}
            	PathMovement.ParseArg ( movement, param, arg, changes[i] );

            	if ( param == "path" ) {
            		// After a path change, the start fraction is recomputed on the new path from
            		// the player's location.
            		movement.from = movement.path.GetFractionOfPath(environment.latLonBase.playerLocation);
            	}
            	else if ( param == "forward" ) {
            		float dist = movement.CurrentDist;
            		// The forward amount is multiplied by 1000, added to the current distance and
            		// turned into a fraction of the path length. Example: distance 5000,
            		// "forward:2" and length 20000 give (5000 + 2000) / 20000 = 0.35, clamped to
            		// between 0 and the path's finish fraction.
            		float distToCover = float.Parse(arg[1], CultureInfo.InvariantCulture)*1000f;
            		float frac = Mathf.Clamp( (dist+distToCover)/movement.path.length, 0f, movement.GetPathFinishFraction() );
            		movement.from = frac;
            	}
            }
            // Reinit runs once, after all tokens, so the movement picks up every changed value
            // together.
            movement.Reinit();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public ChangeMove(List<string> changes) 
        {
            this.changes = changes;
        }

        public bool UpdateAndCheckIfFinished(float deltaTime)
        {
            return true;
        }
    }
}
