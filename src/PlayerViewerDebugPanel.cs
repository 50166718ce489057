/*
 * Shows live player and game state: stats, time and date, backpack, path movement, fade, the globe
 * map camera, asset bundle status, time scale and the palette material count. Getters look up
 * components and singletons every frame. When the map globe, Palettes or the movement component is
 * missing they return a fallback string, so the panel can be open before those exist.
 */
using UnityEngine;

public class PlayerViewerDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		// The Player instance is captured once, on enable; the getters below read its state every
		// frame.
		var player = MonoSingleton<Player>.Instance;

		AddViewer("stress",         ()=> player.playerState.Stress.ToString());
		// Fatigue is derived rather than stored: an energy of 70 shows as "30".
		AddViewer("fatigue",        ()=> (100-player.playerState.Energy).ToString());
		AddViewer("energy",         ()=> player.playerState.Energy.ToString());
		AddViewer("money",          ()=> player.playerState.Money.ToString());
		AddViewer("time",           ()=> player.playerState.GetTimeString(false));
		AddViewer("date",           ()=> player.playerState.GetDateString());

		// Shows "no" when gameState has no PathMovement, otherwise "paused" or "running" depending
		// on IsRunning.
		AddViewer("movement?",      ()=> 	{
												var pathMovement = MonoSingleton<Main>.Instance.gameState.GetComponent<PathMovement>();
												if( null != pathMovement )
												{
													if( ! pathMovement.IsRunning )
														return "paused";
													return "running";
												}
												return "no";
											});
		AddViewer("movement path location", ()=> 	{
												var pathMovement = MonoSingleton<Main>.Instance.gameState.GetComponent<PathMovement>();
												// CurrentDist is divided by 1000, so 2500 shows as
												// "2.5"; without a PathMovement it shows "n/a".
												return null != pathMovement ? (pathMovement.CurrentDist / 1000f).ToString() : "n/a";
											});
		AddViewer("fade?",          ()=> MonoSingleton<FadePanel>.Instance.IsFadeEnabled.ToString());
		AddViewer("backpack space", ()=> player.playerState.GetBackpackFreeSpace().ToString());
		AddViewer("backpack size",  ()=> player.playerState.maxBackpackSize.ToString());
		AddViewer("backpack content",  ()=> string.Join(",",player.playerState.backpackList.ToArray()));
		AddViewer("map constraint", ()=> WPM.WorldMapGlobe.instance != null ? WPM.WorldMapGlobe.instance.constraintPositionEnabled.ToString() : "WPM NOT INITIALIZED");

		AddViewer("timescale", ()=> Time.timeScale.ToString());


    	// The "_" prefix keeps these rows visible whatever the filter is.
    	AddViewer("_BKG",           ()=> MonoSingleton<Main>.Instance.gameState.LastUICommands("bkg"));
		AddViewer("_CAMERA",        ()=> 	{
												var pathMovement = MonoSingleton<Main>.Instance.gameState.GetComponent<PathMovement>();
												// With a PathMovement present it shows that
												// component's two debug keys; otherwise it shows the
												// last "centermap" UI command.
												return pathMovement != null ? pathMovement.debug_key1 + " -> " + pathMovement.debug_key2 : MonoSingleton<Main>.Instance.gameState.LastUICommands("centermap");
											});
		// Each bundle row reads as the group's bundle name followed by True or False, telling
		// whether that bundle is loaded.
		AddViewer("_BUNDLE-TITLES", ()=> string.Format("{0} {1}",WanderlustAssets.GetBundleName(ResourceGroup.ArtTitles), WanderlustAssets.IsBundleLoaded(ResourceGroup.ArtTitles))); 
		AddViewer("_BUNDLE-TILES",  ()=> string.Format("{0} {1}",WanderlustAssets.GetBundleName(ResourceGroup.Maptiles), WanderlustAssets.IsBundleLoaded(ResourceGroup.Maptiles))); 
		AddViewer("_BUNDLE-BKG",    ()=> string.Format("{0} {1}",WanderlustAssets.GetBundleName(ResourceGroup.ArtBackgrounds), WanderlustAssets.IsBundleLoaded(ResourceGroup.ArtBackgrounds)));
    	AddViewer("TILES STATUS", ()=> WPM.WorldMapGlobe.instance != null ? WPM.WorldMapGlobe.instance.tilesStatus : "WPM NOT INITIALIZED");
    	AddViewer("CAMERA STATUS", ()=> WPM.WorldMapGlobe.instance != null ? WPM.WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>().ToString() : "WPM NOT INITIALIZED");
    	AddViewer("CAMERA TRANSFORM", ()=> WPM.WorldMapGlobe.instance != null ? string.Format("P {0} R {1} FOV {2}",WPM.WorldMapGlobe.instance.mainCamera.transform.position, WPM.WorldMapGlobe.instance.mainCamera.transform.rotation, WPM.WorldMapGlobe.instance.mainCamera.fieldOfView) : "WPM NOT INITIALIZED");
    	AddViewer("LAST MAPATTACHER POSITION", ()=> MapAttacher.debug_lastScreenPosition.ToString());
    	AddViewer("Palettes dynamic materials", ()=> MonoSingleton<Palettes>.Instance != null ? MonoSingleton<Palettes>.Instance.DynamicMaterialsCount.ToString() : "Palettes not initialized");
	}
}
