/*
 * Holds the location state shared by camera commands: the player's position, the active path
 * movement, named paths, and the coordinates of widgets now shown. Labels and path widgets are
 * recorded by name so they can be hidden later by removing their coordinates from visibleWidgets.
 * GetLatLonFromString turns the textual location forms used in story commands into lat/lon and
 * returns (0,0) when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using WPM;

namespace TileSetup {
	public class LatLonBase {
		public Vector2				playerLocation;
		public PathMovement			movement;
		public Dictionary<string, PathDesc> paths;

		/// <summary>
		/// Keyed by coordinates, so two widgets at the same point share one entry, and hiding
		/// either one removes it for both.
		/// </summary>
		public HashSet<Vector2> visibleWidgets;
		public Dictionary<string, List<Vector2>> widgetsInPaths = new Dictionary<string, List<Vector2>>();
		public Dictionary<string, Vector2> singleWidgets  = new  Dictionary<string, Vector2>();
		/// <summary>
		/// The field is static, so named locations persist across instances, and hiding a label
		/// does not remove its entry.
		/// </summary>
		private static Dictionary<string, LatLon> locationDict = new Dictionary<string, LatLon>();
		
		public LatLonBase ( Dictionary<string, PathDesc> paths ) {
			this.paths = paths;
			visibleWidgets = new HashSet<Vector2>();
		}

		public void AddLabel ( string label, Vector2 latlon ) {
			singleWidgets[label] = latlon;
			locationDict[label] = new LatLon(latlon.x, latlon.y);
			visibleWidgets.Add ( latlon );
		}

		public void HideLabels () {
			foreach ( var latlon in singleWidgets.Values ) {
				visibleWidgets.Remove( latlon );
			}
			singleWidgets.Clear();
		}

		public void HideLabel ( string label ) {
			if ( singleWidgets.ContainsKey( label ) ) {
				visibleWidgets.Remove( singleWidgets[label] );
				singleWidgets.Remove( label );
			}
		}

		public void HidePath ( string path ) {
			if ( widgetsInPaths.ContainsKey( path ) ) {
				foreach ( var latlon in widgetsInPaths[path] ) {
					visibleWidgets.Remove( latlon );
				}
			}
			widgetsInPaths.Remove( path );
		}

		public void AddWidgetToPath ( string path, Vector2 latlon ) {
			if ( !widgetsInPaths.ContainsKey( path ) ) {
				widgetsInPaths[path] = new List<Vector2>() { latlon };
			}
			else {
				widgetsInPaths[path].Add( latlon );
			}
			visibleWidgets.Add ( latlon );
		}

		public Vector2 GetLatLonFromString ( string s, bool reportWarnings = true ) {
			if ( string.IsNullOrEmpty(s) ) return Vector2.zero;

			s = s.Trim();

			if ( s=="current" || s=="@current" ) {
				return playerLocation;
			}

			// "@from" and "@to" resolve only while a movement with a path exists; otherwise they
			// fall through to the named-location lookup.
			if ( s=="@from" && movement!=null && movement.path!=null ) {
				return movement.path.GetPositionOnPath(movement.from);
			}

			if ( s=="@to" && movement!=null && movement.path!=null ) {
				return movement.path.GetPositionOnPath(movement.to);
			}

			if ( locationDict.TryGetValue(s, out var location) ) {
				return location;
			}

			if ( s.StartsWith("@") ) {
				if ( locationDict.ContainsKey( s ) ) {
					return locationDict[s];
				}

				if ( reportWarnings ) {				
				    // An unresolved "@name" is logged here and then falls through to the (0,0)
				    // result.
				    Debug.LogErrorFormat( "{0} not found in locationDict", s );
				}				
			}
			else if ( s.StartsWith( "%" ) ) {
				var args = s.Split ( ',' );
				float dist = float.Parse(args[0].Substring(1), CultureInfo.InvariantCulture);
				var path = paths[args[1]];
				return path.GetPositionOnPath( dist );
			}
			else if ( s.Contains(",") ) {
				// With two parts, the first is latitude and the second longitude. With three or
				// more, the first two swap roles. Example: "10.5,20" gives (10.5, 20). A
				// non-numeric latitude is looked up as a city using the two strings instead.
				var args = s.Split(',');
				if ( args.Length >= 2 ) {
					var latStr = args[args.Length>=3 ? 1:0].Trim();
					var lonStr = args[args.Length>=3 ? 0:1].Trim();
					if ( float.TryParse( latStr, NumberStyles.Any, CultureInfo.InvariantCulture, out float lat ) ) {
						float lon = float.Parse( lonStr, CultureInfo.InvariantCulture);
						return new Vector2(lat, lon);
					}
					else {
						City city = WPM.WorldMapGlobe.instance.GetCity(lonStr, latStr);
						if ( city!=null ) {
							return city.latlon;
						}

					}
				}
			}
			else {
				// "a:b" is read as lat:lon, or as a city lookup when a is not numeric. A single
				// number is passed as a fraction of the current movement's path.
				string[] parts = s.Split(':');

				if(parts.Length == 2)
				{
					if(float.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var lat))
					{
						var lon = float.Parse(parts[1], CultureInfo.InvariantCulture);
						return new Vector2(lat, lon);
					}
					else
					{
						var city = WPM.WorldMapGlobe.instance.GetCity(parts[0], parts[1]);
						if(city != null)
						{
							return city.latlon;
						}
					}
				}
				else if ( parts.Length==1 ) {
					if ( movement!=null && float.TryParse( s, NumberStyles.Any, CultureInfo.InvariantCulture, out var frac )  ) {
						return movement.path.GetPositionOnPath(frac);						
					}
				}

			}

			// Callers such as CenterMap treat the (0,0) result as "not found".
			if ( reportWarnings ) {
				Debug.LogErrorFormat("Latlon not found for {0}", s );
			}
			return new Vector2(0f, 0f);
		}

		public void AddLatLon ( string name, LatLon position ) {
			locationDict[name] = position;
		}
	}
}
