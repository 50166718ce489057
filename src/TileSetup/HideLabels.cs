/*
 * Removes the named single-location labels from the visible widget set, or all labels when no
 * names are given, then asks the camera operator to refresh. The command has no duration and
 * counts as finished at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WPM;

namespace TileSetup
{
	public class HideLabels : ICameraCommand
	{
		private List<string> labels;

		public static HideLabels Parse ( List<string> symbols ) {
			return new HideLabels(symbols);
		}

		public HideLabels ( List<string> labels ) 
		{
			this.labels = labels;
		}

		public void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe)
		{
			if ( labels.Count == 0 ) {
				environment.latLonBase.HideLabels();
			}
			else {
				// Names that were never added, or were already hidden, are ignored by HideLabel.
				foreach ( var c in labels ) {
					environment.latLonBase.HideLabel ( c );
				}
			}
			environment.cameraOperator?.SetCamera(true);
		}

		public bool UpdateAndCheckIfFinished(float deltaTime)
		{
			return true;
		}

		public override string ToString()
		{
			// An empty list is shown as "all", matching the hide-everything branch of Execute.
			return $"[{nameof(HideLabels)}] {(labels.Count==0?"all":string.Join(" ",labels))}";
		}
	}
}
