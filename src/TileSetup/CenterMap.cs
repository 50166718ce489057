/*
 * Points the globe camera either at a named preset or at a computed view. The computed view uses a
 * zoom distance and the average of one or more location strings, resolved through the
 * environment's LatLonBase. Parse picks the form from the first symbol. Execute applies the
 * preset, or builds a NewGlobeCameraParams and applies it at once, then asks the camera operator
 * to refresh. Subclasses override the protected virtual steps to animate instead of snapping. The
 * command counts as finished only after more than MINIMUM_FRAMES update calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WPM;

namespace TileSetup
{
    public class CenterMap : ICameraCommand {
    	public const float TILE_DOWNLOAD_TIMEOUT = 10f;
    	public const int MINIMUM_FRAMES = 3;

        public static CenterMap Parse ( List<string> symbols ) {
        	// "preset NAME" selects a preset by name. Any other form reads the first symbol as the
        	// zoom and passes the remaining symbols as locations.
        	if ( symbols[0]=="preset" ) {
        		return new CenterMap(symbols[1]);
        	}
        	else {
            	return new CenterMap ( float.Parse(symbols[0], System.Globalization.CultureInfo.InvariantCulture), Extensions.Tail(symbols) );
            }
        }

        protected readonly float zoom;
        protected readonly IList<string> latlons;
        protected readonly string preset;
        protected WorldMapGlobe globe;
        
        int framesElapsed = 0;

        public CenterMap(string preset) {
        	this.preset = preset;
        }

        public CenterMap(float zoom, IList<string> latlons) {
            this.zoom = zoom;
        	// "no-correction" tokens are dropped here, so they never take part in the averaged
        	// location.
        	this.latlons = latlons.Where(latlon => latlon!="no-correction").ToList();
        }

        public void Execute(Environment settings, GlobeCamera camera, WorldMapGlobe globe) {
        	framesElapsed = 0;
            this.globe = globe;
            // The preset constructor leaves latlons null and the zoom constructor leaves preset
            // null, so the branch taken depends on which constructor built the command.
            if( string.IsNullOrEmpty(preset) )
            	SetParamsManually(settings, globe, camera);
            else
            	ApplyPreset(camera);

        	settings.cameraOperator?.SetCamera(true);
        }

        protected virtual void ApplyPreset(GlobeCamera camera)
        {
            camera.SetParameters(preset);
        }

        public override string ToString()
		{
			return $"[CenterMap {zoom} {preset} ({(latlons!=null ? string.Join(" + ", latlons) : string.Empty)})]";
		}

		private void SetParamsManually(Environment environment, WorldMapGlobe globe, GlobeCamera camera)
        {
        	globe.constraintPositionEnabled = false;
            var camparams = CreateCameraParams(environment);
            GlobeCamera gcam = camera.GetComponent<GlobeCamera>();
            ApplyToCamera(camparams, gcam);
        }

        protected virtual void ApplyToCamera(NewGlobeCameraParams camparams, GlobeCamera gcam)
        {
            gcam.SetParameters(camparams, true, true);
        }

        protected virtual NewGlobeCameraParams CreateCameraParams(Environment environment)
        {
            var camparams = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
            camparams.dist = zoom;
            camparams.latlon = CalculateLocation(environment);
            camparams.rot = Vector3.zero;
            // The centre offset is scaled by the zoom distance. Example: zoom 2 and
            // camCenterOffset (0.1, -0.05) give transl (0.2, -0.1, 0).
            camparams.transl = new Vector3(zoom*environment.camCenterOffset.x, zoom*environment.camCenterOffset.y);
            camparams.forceUniformZoomLevel = -1;
            return camparams;
        }

        /// <summary>
        /// Averages the resolved locations, skipping any that resolve to (0,0), which
        /// GetLatLonFromString returns when nothing matches. Example: "10,20" and "30,40" resolve
        /// to (10,20) and (30,40) and average to (20,30). If none resolve, n stays 0 and the
        /// division produces NaN components.
        /// </summary>
        Vector2 CalculateLocation(Environment environment) {
        	Vector2 sum = Vector2.zero;
        	int n = 0;
		    foreach(var latlonCorrection in latlons) {
		        Vector2 latlonInc = environment.latLonBase.GetLatLonFromString(latlonCorrection);
				if ( latlonInc!=Vector2.zero ) {
			        sum += latlonInc;
			        ++n;
			    }
		    }
		    sum /= (float)n;
			return sum;
        }

        public virtual bool UpdateAndCheckIfFinished(float deltatime)
        {
            // MINIMUM_FRAMES is 3, so the fourth call is the first to return true.
            framesElapsed++;
        	return framesElapsed > MINIMUM_FRAMES;
        }
    }
}
