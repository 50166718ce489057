/*
 * Shows one story line: LayoutText or LayoutTextInstantly fills the TextMesh Pro text, then Update
 * holds the reveal until the content manager and the previous sibling line allow it, and only then
 * advances the zoom, alpha and colour tweens. The reveal effect decides how typing ends: at once,
 * when the fade finishes, or when the vertex animator finishes or is skipped. Once typing has
 * completed, the next choice selection marks the line read, and its colour then blends from
 * wetColor to driedColor over dryingTime. Every frame the GameObject name is rebuilt with a prefix
 * that shows what the line is waiting for.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContentView : StoryElementView
{
	[HideInInspector]
	public string originalContent = "";

	public float dryingTime = 16f;
	public ContentEffect effect = ContentEffect.none;
	public float fadeTime = 0.5f;
	/// <summary>
	/// Animation name passed once to RTAnimator after the reveal gates pass, then cleared so it
	/// plays only once.
	/// </summary>
	public string playRTAnim = "";
	private RichTextSubstring richText;
	public Color driedColor;
	public Color wetColor;
	/// <summary>
	/// Number of spaces put before the text; both layout methods reset it to 0 when the text starts
	/// with a lowercase a–z letter.
	/// </summary>
	public int indentSize;
	private FloatTween zoomTween;
	private FloatTween alphaTween;
	private FloatTween wetToDriedTween;
	private CanvasGroup canvasGroup;
	private RectTransform textChild;
	/// <summary>
	/// Set only by the CompleteTyping override, so lines laid out instantly never start the drying
	/// blend; they are dried at once instead.
	/// </summary>
	private bool wetToDriedPossible;
	private bool hasBeenRead;
	private bool wetToDriedPerformed;
	public bool waitForContentManagerTween;
	public bool waitForPreviousLine;
	public bool blocked;
	public bool recalcHeight;
	public bool computeHeight;
	/// <summary>
	/// When set and the game state has no PathMovement, the line is collapsed to zero size in Awake
	/// until Update works out where it belongs relative to its next sibling.
	/// </summary>
	public bool placeUnderHeaderOnNewPage;
	public bool isHeader;
	public bool isGameplayInfo;
	private Vector2 sizeDelta;
	private TextVertexAnimator vertexAnimator;
	/// <summary>
	/// Time.time when the previous line was last seen typing; starts at 0.
	/// </summary>
	private float previousLineTypingLastTime;
	/// <summary>
	/// Set by LayoutTextInstantly so the height is measured on the next Update, after the new text
	/// is in place.
	/// </summary>
	private bool requestLayoutTextNextFrame;
	private const bool USE_NONBREAKING_HYPHENS = false;

	public bool HasBeenRead {
		get {
			return this.hasBeenRead;
		}
	}

	protected override void Awake ()
	{
		base.Awake ();

		zoomTween = new FloatTween ();
		zoomTween.OnChange += OnChangeZoom;

		alphaTween = new FloatTween ();
		alphaTween.OnChange += OnChangeAlpha;
		alphaTween.OnComplete += OnCompleteAlpha;

		wetToDriedTween = new FloatTween ();
		wetToDriedTween.OnChange += OnChangeWetToDried;

		textcolor = wetColor;

		canvasGroup = GetComponent<CanvasGroup>();
		if(!canvasGroup) {
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
		// Stays hidden until a fade tween or LayoutTextInstantly raises alpha.
		canvasGroup.alpha = 0f;

		textChild = (RectTransform) transform.Find("Text");

		// The designed size is kept so it can be restored after the zero-size collapse below.
		sizeDelta = rectTransform.sizeDelta;
		if(placeUnderHeaderOnNewPage) {

			if(MonoSingleton<Main>.Instance.gameState.GetComponent<PathMovement>()) {
				placeUnderHeaderOnNewPage = false;
			} else {
				rectTransform.sizeDelta = Vector2.zero;	
			}

		}

		if(effect == ContentEffect.animating_new) {
			
			vertexAnimator = GetComponent<TextVertexAnimator>();
			if(!vertexAnimator) {
				vertexAnimator = gameObject.AddComponent<TextVertexAnimator>();
			}
			vertexAnimator.Setup(textmp, waitForPreviousLine, waitForContentManagerTween);

		}

		base.Awake();

	}

	void OnChangeZoom (float z)
	{
		this.transform.localScale = new Vector3 (z, z, z);
	}

	void OnChangeAlpha (float a)
	{
		canvasGroup.alpha = a;
	}

	/// <summary>
	/// For the fade effect, the end of the alpha tween is what completes typing.
	/// </summary>
	void OnCompleteAlpha ()
	{
		if (effect == ContentEffect.fade) {
			CompleteTyping ();
		}
	}

	public bool skipped { get; private set; }

	protected override void Update ()
	{
		base.Update ();

		// The name is reset from originalContent each frame so the status prefixes added below
		// never pile up.
		if(isTyping) {
			name = $"ANIM {originalContent}";
		} else {
			name = originalContent;
		}

		// This runs before the blocked check, so a queued height update also happens on blocked
		// lines.
		if(requestLayoutTextNextFrame) {
			LayoutTextNextFrame();
		}

		if(blocked) {
			return;
		}

		if(placeUnderHeaderOnNewPage) {
			
			// Waits, collapsed, until a ContentView, choice group or chevron button follows. If
			// that sibling is a header, this line moves just below it; otherwise it stays in place
			// and this frame ends early. In both cases the saved size comes back and the flag
			// clears.
			int index = transform.GetSiblingIndex();
			if(index + 1 >= transform.parent.childCount) {
				name = $"pUHONP {name}";
				return;
			}
			Transform nextSibling = transform.parent.GetChild(index + 1);

			ContentView nextSiblingContentView = nextSibling.GetComponent<ContentView>();
			ChoiceGroupContainerView nextSiblingChoiceGroupContainerView = nextSibling.GetComponent<ChoiceGroupContainerView>();
			ChevronButtonView nextSiblingChevronButtonView = nextSibling.GetComponent<ChevronButtonView>();
			if(!nextSiblingContentView && !nextSiblingChoiceGroupContainerView && !nextSiblingChevronButtonView) {
				name = $"pUHONP {name}";
				return;
			}
			
			if(nextSiblingContentView && nextSiblingContentView.isHeader) {

				transform.SetSiblingIndex(index+1);
				rectTransform.sizeDelta = sizeDelta;
				placeUnderHeaderOnNewPage = false;

			} else {

				rectTransform.sizeDelta = sizeDelta;
				placeUnderHeaderOnNewPage = false;
				name = $"pUHONP {name}";
				return;

			}

		}

		// These gates apply only while the line still has to reveal. Returning early also skips
		// the tween loops below, so a started fade is held at its first value.
		if (isTyping || alphaTween.tweening && effect == ContentEffect.fade) { 

			if(waitForContentManagerTween && MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.typingForbidden) {
				name = $"tf {name}";
				return;
			}

			// Waits while the previous line types, then for GetTimeBetweenParagraphs more, counted
			// from the last frame it was seen typing. Example: last seen typing at 10 s with a 1.5
			// s gap, this line starts at 11.5 s. If it was never seen typing, the stamp stays 0
			// and the gap holds only while Time.time is below it.
			if(waitForPreviousLine) {
				int index = transform.GetSiblingIndex();
				Transform previousSibling = index > 0 ? transform.parent.GetChild(index-1) : null;
				if(previousSibling) {
					var previousLine = previousSibling.GetComponent<ContentView>();
					if(previousLine) {
						if(previousLine.isTyping) {
							previousLineTypingLastTime = Time.time;
							name = $"WfT {this.name}";
							return;
						} else {
							float timeToWait = MonoSingleton<Main>.Instance.gameState.GetTimeBetweenParagraphs(previousLine);

							if(UnityEngine.Time.time < previousLineTypingLastTime  + timeToWait) {
								name = $"{(previousLineTypingLastTime  + timeToWait - Time.time).ToString()} {this.name}";
								return;
							}
						}
					}
				}
			}

		}

		if (playRTAnim != "") {
			Debug.Log($"Line {name}: playing animation");
			RTAnimator.Animate (gameObject, playRTAnim);
			playRTAnim = "";
		}

		// Tweens move only when looped here, so they advance only on frames that get past the
		// gates.
		if (zoomTween.tweening) {
			zoomTween.Loop ();
		}

		if (alphaTween.tweening) {
			alphaTween.Loop ();
		}

		if (wetToDriedTween.tweening) {
			wetToDriedTween.Loop ();
		}

		// With no effect, typing completes as soon as the gates let the line through.
		if (effect == ContentEffect.none && isTyping) {
			CompleteTyping ();
		}

		// The first frame that passes starts the vertex animation. Later frames complete typing
		// when it finishes, or show all the text at once if the skip button is pressed after the
		// player has made a choice.
		if(effect == ContentEffect.animating_new) {
			if(!vertexAnimator.started) {
				vertexAnimator.charactersPerSecond = 66.6668f;
				vertexAnimator.Play();
			} else if(vertexAnimator.finished) {
				CompleteTyping();
			} else if(MonoSingleton<Main>.Instance.gameState.hasMadeAChoice && WanderlustInput.SkipButtonPressed) {
				skipped = true;
				vertexAnimator.ShowInstantly();
				CompleteTyping();
			}

		}

		// Drying starts only once typing has completed and a choice has been selected since.
		if (!wetToDriedPerformed && hasBeenRead && wetToDriedPossible) {
			WetToDried ();
		}

		// Outside the blend, the colour is pinned each frame to the end that matches
		// wetToDriedPerformed.
		if (!wetToDriedTween.tweening) {
			if (wetToDriedPerformed) {
				textcolor = driedColor;
			} else {
				textcolor = wetColor;
			}
		}
	}

	/// <summary>
	/// Shows the whole text with no reveal. It fills every text target, completes typing through
	/// the base class so no read handler is added, clears the wait flags, and makes the line opaque
	/// and already dried.
	/// </summary>
	public void LayoutTextInstantly(string content) {

		Debug.Log($"LayoutTextInstantly {content}");

		// For now, first letter lowercase then it is probably a continuation from the previous one
		if(content.Length > 0 && content[0] >= 'a' && content[0] <= 'z') {
			indentSize = 0;
		}

		requestLayoutTextNextFrame = true;

		if(indentSize > 0) {
			// Trimming here lets the indent replace any leading spaces.
			content = new String(' ', indentSize) + content.Trim();
		}

		if(text) {
			text.text = content;
		}

		if (useMultipleTexts) {
			FillMultipleTexts(content);
		} else if (textmp) {
			textmp.text = content;
		}

		base.CompleteTyping();

		this.content = content;

		placeUnderHeaderOnNewPage = false;
		waitForPreviousLine = false;
		waitForContentManagerTween = false;

		if(canvasGroup) {
			canvasGroup.alpha = 1f;
		}

		wetToDriedPerformed = true;
		textcolor = driedColor;

		if(effect == ContentEffect.animating_new) {
			vertexAnimator.ShowInstantly();
		}
		
	}

	/// <summary>
	/// Sets the preferred height to fit the text, but only when there is a text child or multiple
	/// texts, a layout element exists, and computeHeight is set.
	/// </summary>
	private void LayoutTextNextFrame() {

		requestLayoutTextNextFrame = false;
		if((textChild || useMultipleTexts) && layoutElement && computeHeight) {

			if(effect == ContentEffect.animating_new) {
				layoutElement.preferredHeight = textmp.GetParagraphHeight();
			} else if(useMultipleTexts) {
				float requiredHeight = 0f;
				foreach(var textMeshProUGUI in textmps) {
					requiredHeight = Mathf.Max(requiredHeight, textMeshProUGUI.preferredHeight - textMeshProUGUI.rectTransform.anchoredPosition.y);
				}
				layoutElement.preferredHeight = requiredHeight;
			} else {
				layoutElement.preferredHeight = textmp.GetParagraphHeight();
			}

		}

	}

	/// <summary>
	/// Applies the indent, fills the text targets and starts the effect. Fade tweens alpha from 0
	/// to 1 over fadeTime, none leaves completion to Update, and animating_new fades in over 0.25 s
	/// and sizes the line at once.
	/// </summary>
	public void LayoutText (string content, string lastChosenChoiceText = "")
	{
		if (content.Length > 0 && content [0] >= 'a' && content [0] <= 'z') {
			indentSize = 0;
		}

		if (indentSize > 0) {
			content = new String (' ', indentSize) + content;
		}

		var richText = new RichTextSubstring (content);

		var lastrichText = new RichTextSubstring (lastChosenChoiceText);

		int sameCharactersAsBefore = 0;

		for (int i = 0; i < content.Length; i++) {

			if (i >= lastChosenChoiceText.Length || i + indentSize >= richText.plainText.Length || i >= lastrichText.plainText.Length) {
				break;
			}

			if (richText.plainText [i + indentSize] != lastrichText.plainText [i]) {
				break;
			}

			sameCharactersAsBefore += 1;

		}

		if (useMultipleTexts) {

			FillMultipleTexts (content);

			LayoutTextNextFrame ();

		} else if (textChild) {

			var tmpText = textChild.GetComponent<TextMeshProUGUI> ();
			if (tmpText) {
				tmpText.text = content;
			}

		}

		base.LayoutText (content);

		if (effect == ContentEffect.fade) {

			if (text) {
				text.text = content;
			}
			if (useMultipleTexts) {
				FillMultipleTexts (content);
			} else if (textmp) {
				textmp.text = content;
			}

			alphaTween.Tween (0f, 1, fadeTime);

		} else if (effect == ContentEffect.none) {

			if (text) {
				text.text = content;
			}
			if (useMultipleTexts) {
				FillMultipleTexts (content);
			} else if (textmp) {
				textmp.text = content;
			}

		} else if(effect == ContentEffect.animating_new) {

			alphaTween.Tween(0f, 1, 0.25f);

			if(computeHeight) {
				// Forcing the mesh update makes the paragraph height reflect the new text before
				// any characters appear, so the layout can reserve the space now.
				textmp.ForceMeshUpdate();
				float requiredHeight = textmp.GetParagraphHeight();
				rectTransform.SetHeight(requiredHeight);
				layoutElement.preferredHeight = requiredHeight;
			}

		}
	}

	/// <summary>
	/// Tweens scale from 0.5 down to 0 and alpha from 1 to 0 over 0.15 s, then returns the line to
	/// the pool.
	/// </summary>
	public void OnClicked ()
	{
		float t = 0.15f;
		zoomTween.Tween (0.5f, 0f, t);
		alphaTween.Tween (1f, 0f, t, onComplete: () => ObjectPool.Despawn (transform));
	}

	protected override void CompleteTyping ()
	{
		// Runs once per reveal; Unity's null check also stops calls on a destroyed component.
		if (this == null || !isTyping)
			return;

		base.CompleteTyping ();

		wetToDriedPossible = true;

		// The line counts as read at the next choice selection, which lets Update start the drying
		// blend.
		MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.onChoiceSelected += () => hasBeenRead = true;

	}

	void WetToDried ()
	{
		// The flag is set first so Update starts the blend only once.
		wetToDriedPerformed = true;
		wetToDriedTween.Tween (0f, 1f, dryingTime);
	}

	void OnChangeWetToDried (float t)
	{
		textcolor = Color.Lerp (wetColor, driedColor, t);
	}

	public void FadeOutAndDie ()
	{
		alphaTween.Tween (1, 0f, 1f, onComplete: Die);
	} 

	void Die ()
	{
		ObjectPool.Despawn (transform);
	}

}
