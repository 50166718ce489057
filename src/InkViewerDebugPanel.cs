using Ink.Runtime;
using UnityEngine;

public class InkViewerDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		var _instance = MonoSingleton<Main>.Instance.gameState.story;
		if( _instance == null )
			return;

		foreach(var v in _instance.variablesState)
		{
			var name = v;			
			AddViewer(name,delegate() { return _instance.variablesState[name].ToString(); });
		}
	}
}
