/*
 * Fills a debug panel with label rows, each carrying a "->" button that runs one debug command on
 * the debug singleton. The commands open the jump-to-part menu, change the time scale, export the
 * save or press the chevron. Two further buttons toggle scene objects that are looked up once, by
 * hierarchy path, each time the panel is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Serialization;

public class DebugActionsPanel : DebugPanel
{
	protected override void InitElements()
	{
		// These stay null when the path lookup finds nothing, and the toggle closures below, which
		// capture them, then do nothing.
		GameObject loadingLog = null;
		GameObject fpsCounter = null;

		var T = transform.Find("/UI Canvas/MAIN_PANEL/Game Intro/Main screen/Loading log");
		if( T ) 
		{
			loadingLog = T.gameObject;
		}
		T = transform.Find("/UI Canvas/MAIN_PANEL/FPS");
		if( T ) 
		{
			fpsCounter = T.gameObject;
		}

		// Opening the menu and pressing the chevron are both followed by TogglePanel(-1) on the
		// same singleton.
		AddAction(AddViewer("[Debug menu]"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.ShowJumpToPartMenu(); MonoSingleton<WanderlustDebugParadise>.Instance.TogglePanel(-1);});
		// These rows have no getter, so the base panel shows only the red label; AddAction puts
		// the button inside the row.
		AddAction(AddViewer("1x speed"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.ChangeTimeScale(1f);});
		AddAction(AddViewer("2x speed"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.ChangeTimeScale(2f);});
		AddAction(AddViewer("5x speed"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.ChangeTimeScale(5f);});
		AddAction(AddViewer("Export save"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.ExportSave();});
		AddAction(AddViewer("Press Chevron"), "->", delegate() { MonoSingleton<WanderlustDebugParadise>.Instance.PressChevron(); MonoSingleton<WanderlustDebugParadise>.Instance.TogglePanel(-1);});
		AddAction(AddViewer("Toggle FPS Counter"), "->", delegate() { if( fpsCounter ) fpsCounter.SetActive(! fpsCounter.activeSelf); });
		AddAction(AddViewer("Toggle Loading Log"), "->", delegate() { if( loadingLog ) loadingLog.SetActive(! loadingLog.activeSelf); });
	}
	
	IEnumerator DeleteCloudSaves()
	{
		yield return PlayerSaveManager.DeleteCloudSave("");
		yield return PlayerSaveManager.DeleteCloudSave("persistent");
		yield return PlayerSaveManager.DeleteCloudSave("settings");
		yield return PlayerSaveManager.DeleteCloudSave("settings 2");
		yield return PlayerSaveManager.DeleteCloudSave("main-story-finished-0");
		yield return PlayerSaveManager.DeleteCloudSave("main-story-finished-1");
		yield return PlayerSaveManager.DeleteCloudSave("main-story-finished-2");
		Application.Quit();
	}
}
