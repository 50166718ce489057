/*
 * Lists each visit-count key of the Ink story and reads its count by key every frame. The keys are
 * gathered only on enable.
 */
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

public class VisitCountDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		var story = MonoSingleton<Main>.Instance.gameState.story;
		if( !story )
			return;

		foreach(KeyValuePair<string,int> kv in story.visitCounts)
		{
			string name = kv.Key;
			AddViewer(name,delegate() { return story.visitCounts[name].ToString(); });
		}
	}
}
