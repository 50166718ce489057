/*
 * How a ContentView reveals its text: at once, by fading in, or typed in by its vertex animator.
 */
public enum ContentEffect
{
	none,
	fade,
	animating_new
}
