/*
 * Base of the views in the story column (lines, choices, chevrons). LayoutText puts the content
 * into the text components and starts "typing"; CompleteTyping ends it. A subclass decides when
 * typing is complete; until then the lines after it wait (ContentManager, ContentView). Awake
 * finds the text components and the layout element where the prefab leaves them unset.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryElementView : UIMonoBehaviour
{
	public TextMeshProUGUI textmp;
	public Text text;
	public LayoutElement layoutElement;
	/// <summary>
	/// The content goes into every TextMeshPro text under the view (textmps) instead of textmp.
	/// </summary>
	public bool useMultipleTexts;
	/// <summary>
	/// A colour blend of the text; the palette stops it before it writes its own colours.
	/// </summary>
	public FloatTween colorTween = new FloatTween();

	public string content { get; set; } = "";
	public bool isTyping { get; private set; }

	Color _textcolor = Color.white;
	public Color textcolor {
		get {
			return _textcolor;
		}
		set {
			_textcolor = value;
			if (text)
				text.color = value;
			if (useMultipleTexts) {
				foreach (var t in textmps)
					t.color = value;
			} else if (textmp) {
				textmp.color = value;
			}
		}
	}

	protected IEnumerable<TextMeshProUGUI> textmps {
		get {
			return GetComponentsInChildren<TextMeshProUGUI>(true);
		}
	}

	protected virtual void Awake()
	{
		if (!textmp)
			textmp = GetComponentInChildren<TextMeshProUGUI>(true);
		if (!text)
			text = GetComponentInChildren<Text>(true);
		if (!layoutElement)
			layoutElement = GetComponent<LayoutElement>();
	}

	protected virtual void Update()
	{
		if (colorTween.tweening)
			colorTween.Loop();
	}

	public virtual void LayoutText(string content)
	{
		this.content = content;
		if (text)
			text.text = content;
		if (useMultipleTexts)
			FillMultipleTexts(content);
		else if (textmp)
			textmp.text = content;
		isTyping = true;
	}

	protected virtual void CompleteTyping()
	{
		isTyping = false;
	}

	protected void FillMultipleTexts(string content)
	{
		foreach (var t in textmps)
			t.text = content;
	}
}
