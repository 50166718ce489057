/*
 * Shows the logger's entries as one colored text row. Two buttons switch between all entries and
 * warnings and errors only, and turn stack traces on or off.
 */
using System.Text;
using UnityEngine;

public class LogPanel : DebugPanel
{
    bool showStackTrace;
    bool showOnlyWarningsAndErrors;

	protected override void InitElements()
	{
		// The leading "_" keeps these rows visible under any filter. ShowLog applies the filter to
		// the entry text instead.
		AddAction(AddViewer("_ Toggle Log Type", ()=> showOnlyWarningsAndErrors ? "Warnings/Errors" : "All"), "->", delegate() { showOnlyWarningsAndErrors=!showOnlyWarningsAndErrors; });
		AddAction(AddViewer("_ Toggle Stack Trace", ()=> showStackTrace ? "Show" : "Hide"), "->", delegate() { showStackTrace=!showStackTrace; });

		AddViewer("_Log", ShowLog);
	}
	
	private string ShowLog()
	{
		var sb = new StringBuilder();
		sb.AppendLine();

		foreach(var e in MonoSingleton<WanderlustLogger>.Instance.logEntries)
		{
			if( showOnlyWarningsAndErrors && e.logType==LogType.Log )
				continue;

			if( filter != "" && ! e.log.ToLower().Contains(filter))
				continue;

			// Warnings are wrapped in orange and other non-Log types in red. Their stack trace is
			// always appended, while plain log entries get one only when showStackTrace is on.
			bool colorize = false;
			if( e.logType != LogType.Log )
			{
				colorize = true;
				if( e.logType==LogType.Warning)
					sb.Append("<color=orange>");
					else
					sb.Append("<color=red>");
			}

			sb.Append(e.logType);
			sb.Append(" ");
			sb.Append(e.log);
			if( colorize )
				sb.Append("</color>");

			sb.AppendLine();
			
			if( showStackTrace || e.logType!=LogType.Log )
				sb.AppendLine(e.stack);
		}
		
		return sb.ToString(); 
	}
}
