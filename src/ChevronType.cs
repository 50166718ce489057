/*
 * The look of a chevron button; the value is the index into ChevronButtonView.imageVariants, and
 * ink's "wait for click N" gives it as a number.
 */
public enum ChevronType
{
	Standard = 0,
	EndOfStory = 1
}
