/*
 * A text with rich-text markup (<b>, <color=…>, </i>, …) and the same text without the tags.
 */
using System.Text.RegularExpressions;

public class RichTextSubstring
{
	static readonly Regex tag = new Regex("<[^<>]*>");

	public readonly string plainText;

	public RichTextSubstring(string richText)
	{
		plainText = tag.Replace(richText, "");
	}
}
