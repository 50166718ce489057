/*
 * Whether a tween's timer is counting; saved by name with the tween (Serializer).
 */
public enum TimerState
{
	Stopped,
	Running
}
