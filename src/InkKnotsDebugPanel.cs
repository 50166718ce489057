/*
 * Lists every divert target of the story's main container as a row whose button jumps the story
 * there. Before the jump it resets the callstack and hides the packing panel.
 */
using Ink.Runtime;
using UnityEngine;

public class InkKnotsDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		var story = MonoSingleton<Main>.Instance.gameState.story;
		if( !story )
			return;

		foreach(string s in story.divertsFromMainContainer)
		{
			// Each closure keeps its own copy of the knot name.
			var _name = s;
			AddAction(AddViewer(s), "->", delegate() { ChangePath(_name);});
		}
	}

	void ChangePath(string name)
	{
		MonoSingleton<Main>.Instance.gameState.story.ResetCallstack();
		MonoSingleton<Main>.Instance.gameState.packingPanel.Hide(false);
		MonoSingleton<Main>.Instance.gameState.AdvanceStory(name);
    }
}
