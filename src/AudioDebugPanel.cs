/*
 * Shows FMOD audio state in a debug panel: the loaded banks, the music and ambience events the
 * audio player reports, and a dump of each tracked event instance that is playing. The base panel
 * re-runs every getter each frame, so all of this text is rebuilt live from the audio player's
 * dictionary of event instances.
 */
using System.Text;
using FMOD.Studio;
using UnityEngine;

public class AudioDebugPanel : DebugPanel
{
	protected override void InitElements()
	{
		// The leading newline puts the bank list on the lines below the "name =" label that the
		// base panel adds in front of it.
		AddViewer("loaded banks",              ()=> "\n"+string.Join("\n", FMODUnity.RuntimeManager.LoadedBanks),true);
		AddViewer("script music event",        ()=> MonoSingleton<Main>.Instance.AudioPlayer.currentlyPlayingMusicEvent,true);
		AddViewer("script ambience event",     ()=> MonoSingleton<Main>.Instance.AudioPlayer.currentlyPlayingAmbienceEvent,true);
		AddViewer("fmod events",               ()=> getFmodEvents(),true);
	}

	private string getFmodEvents()
	{
		var sb = new StringBuilder();
		sb.AppendLine();

		PLAYBACK_STATE playbackstate;
		EventDescription eventDescription;
		string path;
		int parameterCount;
		int i; 
		int pos;
		FMOD.Studio.ParameterInstance parameter;
		FMOD.Studio.PARAMETER_DESCRIPTION description;
		float value;
		// Instances whose playback state is anything other than PLAYING are skipped. A playing
		// event prints as its path, then one indented "name:value" line per parameter, then
		// "[pos]:" with its timeline position.
		foreach(EventInstance item in MonoSingleton<Main>.Instance.AudioPlayer.eventInstances.Values)
		{
			item.getPlaybackState(out playbackstate);
			if( playbackstate != PLAYBACK_STATE.PLAYING )
				continue;

			item.getDescription(out eventDescription);
			eventDescription.getPath(out path);
			sb.AppendFormat("{0}\n",path);

			item.getParameterCount(out parameterCount);
			for(i=0;i<parameterCount;i++)
			{
				item.getParameterByIndex(i, out parameter);
				parameter.getDescription(out description);
				parameter.getValue(out value);
				sb.AppendFormat("    {0}:{1}\n",(string)description.name,value);
			}

			item.getTimelinePosition(out pos);
			sb.AppendFormat("    [pos]:{0}\n",pos);
		}

		return sb.ToString();
	}
}
