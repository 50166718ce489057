/*
 * Switches the globe to another tile bundle. If the bundle's folder already exists in the tile
 * cache, and the environment allows it, a popup asks whether to delete it. Confirming deletes it
 * and declining skips that, and both end the wait. The switch itself is started by polling
 * UpdateAndCheckIfFinished, and the command finishes once the globe reports the reset done.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WPM;

namespace TileSetup {
    public class UICommand : ICameraCommand
    {
		private readonly string tilesBundle;

		private bool tilesReset;
		private WorldMapGlobe globe;
		private Environment environment;
		private bool waitingForDecision;
		private bool tilesBeingReset;

		/// <summary>
		/// The first symbol starting with "tiles" is split on '=' and its second part taken, so
		/// "tiles=maptiles/x" gives "maptiles/x"; with no such symbol the result is null.
		/// </summary>
		public static UICommand Parse(List<string> symbols)
		{
			foreach (string symbol in symbols)
			{
				if (symbol.StartsWith("tiles"))
				{
					return new UICommand(symbol.Split('=')[1]);
				}
			}

			return null;
		}

		public UICommand(string tilesBundle)
		{
			this.tilesBundle = tilesBundle;
		}

		public override string ToString()
		{
			return string.Format("[UICommand] Change tiles to {0}", tilesBundle);
		}

		public void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe)
		{
			// Clears the flags first, so the same instance can be executed again.
			tilesBeingReset = false;
			tilesReset = false;

			this.globe = globe;
			this.environment = environment;

			ChangeTilesBundle();
		}

		private void ChangeTilesBundle()
		{
			tilesReset = false;
			if (Directory.Exists(GetDirectory()) && !environment.dontTryToDeleteOldTiles)
			{
				waitingForDecision = true;
				environment.confirmationPopup.Show(string.Format("Delete {0} directory?", tilesBundle), HandleDeleteConfirmed, Continue);
			}
			else
			{
				Continue();
			}
		}

		private string GetDirectory()
		{
			return Path.Combine(globe.tilesCachePath, tilesBundle);
		}

		private void Continue()
		{
			waitingForDecision = false;
		}

		private void HandleDeleteConfirmed()
		{
			Directory.Delete(GetDirectory(), true);
			Continue();
		}
		private void ResetTiles()
		{
			tilesBeingReset = true;
			globe.ToggleDownloadingTiles(false);
			globe.tilesBundlePath = tilesBundle;
			globe.ResetTiles(HandleResetFinished);
		}

		private void HandleResetFinished()
		{
			globe.ToggleDownloadingTiles(true);
			tilesReset = true;
		}

		public bool UpdateAndCheckIfFinished(float deltaTime)
		{
			// The reset starts only once no decision is pending and the globe has no tile loads in
			// flight. tilesBeingReset keeps it to a single start per Execute.
			if (!waitingForDecision && globe.tileConcurrentLoads == 0 && !tilesBeingReset)
			{
				ResetTiles();
			}
			return tilesReset && !waitingForDecision;
		}
    }
}
