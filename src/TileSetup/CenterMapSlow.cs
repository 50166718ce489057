/*
 * Does what CenterMap does, but animates the camera over a duration to the preset or the computed
 * view instead of setting it at once. It reports finished only after the duration has elapsed and
 * the base frame count has also passed its minimum.
 */
using System.Collections.Generic;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class CenterMapSlow : CenterMap
    {
        public static CenterMapSlow Parse(List<string> symbols)
        {
            // The preset form needs "preset NAME DURATION". The other form needs "ZOOM DURATION"
            // followed by at least one location. Anything shorter logs an error and returns null,
            // which InkParser skips.
            if(symbols.Count >= 3 && symbols[0] == "preset")
            {
            	var duration = float.Parse(symbols[2], System.Globalization.CultureInfo.InvariantCulture);
                return new CenterMapSlow(symbols[1], duration);
            }
            else if(symbols.Count > 2)
            {
                var zoom = float.Parse(symbols[0], System.Globalization.CultureInfo.InvariantCulture);
                var time = float.Parse(symbols[1], System.Globalization.CultureInfo.InvariantCulture);
                return new CenterMapSlow(zoom, time, symbols.GetRange(2, symbols.Count - 2));                
            }
            else
            {
                Debug.LogError(">>> centermapslow has invalid argument" );
            }
            return null;
        }

        private readonly float duration;
    	private float timeElapsed = 0f;

        protected override void ApplyToCamera(NewGlobeCameraParams camparams, GlobeCamera gcam)
        {
        	timeElapsed = 0f;
            // The animation uses the same parameters the base class would have applied instantly.
            gcam.AnimateTo(camparams, duration, true);
        }
        
        public override bool UpdateAndCheckIfFinished(float deltatime)
        {
        	timeElapsed += deltatime;
            // Because && short-circuits, the base frame counter advances only after the duration
            // has passed. Example: duration 1 and delta 0.5 give 0.5, 1.0 and 1.5; the count then
            // reaches 1 through 4, so the sixth call returns true.
            return timeElapsed > duration && base.UpdateAndCheckIfFinished(deltatime);
        }

        protected override void ApplyPreset(GlobeCamera camera)
        {
            camera.AnimateTo(preset, duration);
        }

        public CenterMapSlow(string preset, float duration) : base(preset)
        {
            this.duration = duration;
        }

        public override string ToString()
		{
			return $"[CenterMapSlow {duration} {base.ToString()}]";
		}

		public CenterMapSlow(float zoom, float duration, List<string> latlons) : base(zoom, latlons)
		{
			this.duration = duration;
		}
	}

}
