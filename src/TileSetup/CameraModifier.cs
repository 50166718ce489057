/*
 * Turns "key=value" tokens into one camera animation and reports it finished once its duration has
 * passed. Parse collects multipliers (keys ending in '*') and additive offsets (keys ending in
 * '+') into a GlobeCameraParamsModifier, along with a duration. Execute zeroes the timer and hands
 * the modifier and duration to the camera. UpdateAndCheckIfFinished is then called with each
 * frame's delta time and adds it to the timer. Execute must run before those checks, because it is
 * the only place the timer is reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class CameraModifier : ICameraCommand {
        
        public static CameraModifier Parse ( List<string> symbols ) {
            var modifier = new GlobeCameraParamsModifier();
            float	time = 0f;
            // Each symbol must be key=value. Only the text between the first and second '=' is
            // used as the value. A repeated key overwrites the earlier value; for example
            // "rotx+=15" sets rotMod.x to 15.
            for ( int i=0 ; i<symbols.Count ; i++ ) {
                var arg = symbols[i].Split('=');
                var param = arg[0].Trim();
                var val = arg[1].Trim();

                if ( param=="time" ) {
                    // With no time key the duration stays 0, so the first UpdateAndCheckIfFinished
                    // call already returns true.
                    time = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="dist*" ) {
                    modifier.distMult = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="fov*" ) {
                    modifier.fovMult = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="dist+" ) {
                    modifier.distMod = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="rotx+" ) {
                    modifier.rotMod.x = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="roty+" ) {
                    modifier.rotMod.y = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="rotz+" ) {
                    modifier.rotMod.z = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="translx*" ) {
                    modifier.translMult.x = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="transly*" ) {
                    modifier.translMult.y = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="translz*" ) {
                    modifier.translMult.z = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="translx+" ) {
                    modifier.translMod.x = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="transly+" ) {
                    modifier.translMod.y = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else if ( param=="translz+" ) {
                    modifier.translMod.z = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else {
                    Debug.LogError( "invalid argument to cammodifier: " + symbols[i] );
                }
            }
            return new CameraModifier(modifier, time);
        }

        readonly GlobeCameraParamsModifier modifier;
        readonly float time;

        /// <summary>
        /// Seconds accumulated since the last Execute, compared against time.
        /// </summary>
        float timeElapsed = 0f;
        
        public void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe)
        {
            timeElapsed = 0f;
            camera.AnimateModifier( modifier, time );
        }

        public override string ToString()
        {
            return $"[CameraModifier {modifier} {time}";
        }

        public bool UpdateAndCheckIfFinished(float deltaTime)
        {
            timeElapsed += deltaTime;
            // Example: with time = 2 and frames of 0.5 s, the sums are 0.5, 1.0, 1.5 and 2.0, so
            // the fourth call returns true.
            return timeElapsed >= time;
        }

        public CameraModifier(GlobeCameraParamsModifier modifier, float time) {
            this.time = time;
            this.modifier = modifier;
        }
    }
}
