/*
 * Lists each Ink story variable and reads its current value by name every frame. The variable
 * names are collected once, on enable.
 */
using Ink.Runtime;
using UnityEngine;

public class InkViewerDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		var story = MonoSingleton<Main>.Instance.gameState.story;
		if( story == null )
			return;

		foreach(var v in story.variablesState)
		{
			var name = v;			
			AddViewer(name,delegate() { return story.variablesState[name].ToString(); });
		}
	}
}
