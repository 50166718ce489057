/*
 * Reveals a TextMeshPro text over time by fading in vertex-colour alpha, either per character or
 * per word. Setup stores the text and wait options and hides everything. Play records the start
 * time, scales the configured rate by the player's text-speed setting and runs a first update.
 * Update then advances dt and recolours on frames where CanAnimate allows it. t0 doubles as the
 * running flag, with zero meaning not animating. contentManager.OnLineEnded is called when the
 * first line is revealed or on ShowInstantly, guarded by onFirstLineEndedPlayed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextVertexAnimator : MonoBehaviour
{
	#region Private Fields

	/// <summary>
	/// Update runs only while t0 is positive. dt grows only on frames that CanAnimate allows, so a
	/// pause does not skip any text.
	/// </summary>
	private float t0;
    private float dt;

    #endregion Private Fields

    #region Public Properties

    public float charactersPerSecond;
    public float wordsPerSecond;

    #endregion Public Properties

    #region Private Properties

    private TextMeshProUGUI text;
    private Action onComplete;
    private ContentView contentView;
    private bool waitForPreviousLine;
    private bool waitForContentManagerTween;

    public bool finished
    {
        get;
        private set;
    }

    public bool started
    {
        get; private set;
    }

    #endregion Private Properties

    #region Public Methods

    public void Setup(TextMeshProUGUI _text, bool _waitForPreviousLine, bool _waitForContentManagerTween)
    {
        contentView = GetComponent<ContentView>();

        text = _text;
        text.maxVisibleCharacters = 0;
        text.maxVisibleWords = 0;
        waitForPreviousLine = _waitForPreviousLine;
        waitForContentManagerTween = _waitForContentManagerTween;
	}

    public void Play()
    {
        // Play starts the animation once; later calls are ignored.
        if (started) { return; }

		t0 = Time.time;
        dt = 0;

        onFirstLineEndedPlayed = false;

        started = true;
        // Maps the textSpeed setting to a rate multiplier: 0 gives 20x, 0.5 gives 1x and 1 gives
        // 0.25x. For example, 40 characters per second at a setting of 1 becomes 10.
        var textSpeedEvaluator = new AnimationCurve(
            new Keyframe(0f, 20f),
            new Keyframe(0.01f, 4f),
            new Keyframe(0.5f, 1f),
            new Keyframe(1f, 0.25f));

		// Words take priority when both rates are positive. The other limit is opened fully, so
		// only the chosen unit controls visibility.
		if (wordsPerSecond > 0) {
			text.maxVisibleCharacters = int.MaxValue;

			wordsPerSecond = wordsPerSecond * textSpeedEvaluator.Evaluate(MonoSingleton<Settings>.Instance.textSpeed);

		} else if (charactersPerSecond > 0) {
			text.maxVisibleWords = int.MaxValue;

			charactersPerSecond = charactersPerSecond * textSpeedEvaluator.Evaluate(MonoSingleton<Settings>.Instance.textSpeed);

		}		else {
			Debug.LogError("TextVertexAnimator requires one of 2 variables set to positive value: charactersPerSecond or wordsPerSecond");
		}

		UpdateText ();
	}

	/// <summary>
	/// The last Time.time at which the previous sibling was seen typing; the paragraph pause is
	/// measured from it.
	/// </summary>
	float previousLineTypingLastTime;
	/// <summary>
	/// Blocks while this content view is blocked. When waiting for the previous line, it also
	/// blocks while the previous sibling ContentView is typing and for GetTimeBetweenParagraphs
	/// seconds after it was last seen typing. It blocks as well while the content manager forbids
	/// typing.
	/// </summary>
	bool CanAnimate() {
        if (contentView && contentView.blocked) { return false; }
        if (waitForPreviousLine )
        {
			var myIndex = transform.GetSiblingIndex();
			Transform previousSibling = myIndex > 0 ? transform.parent.GetChild(myIndex - 1) : null;
			if (previousSibling)
			{
				var previousLine = previousSibling.GetComponent<ContentView>();
				if (previousLine)
				{
					if (previousLine.isTyping) {
						previousLineTypingLastTime = Time.time;
						return false;
					}
					else
					{
						if (Time.time < previousLineTypingLastTime + MonoSingleton<Main>.Instance.gameState.GetTimeBetweenParagraphs(previousLine))
						{
							return false;
						}
					}

				}
			}
		}
        if (waitForContentManagerTween && MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.typingForbidden)
        {
            return false;
        }

		return true;
	}

	public float animationTime = 0.5f;

    /// <summary>
    /// Makes every character visible at full opacity in the text colour, marks the animation
    /// started and finished, and fires OnLineEnded if it has not fired yet.
    /// </summary>
    public void ShowInstantly()
    {
        if (!finished)
        {
            started = true;
            finished = true;
            text.maxVisibleCharacters = int.MaxValue;
            text.maxVisibleWords = int.MaxValue;
            // Zero t0 stops Update from animating any further.
            t0 = 0;

            Color32 color;
            color = new Color32((byte)(255f * text.color.r), (byte)(255f * text.color.g), (byte)(255f * text.color.b), 255);

            for (int i = 0; i < text.textInfo.characterCount; i++) {
				SetCharacterColor (i, color);
			}
			UpdateTextMesh ();

            if (!onFirstLineEndedPlayed)
            {
                onFirstLineEndedPlayed = true;
                MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.OnLineEnded();
            }
        }
    }

    void Update()
    {
        if (t0 > 0f && CanAnimate())
        {
            dt += Time.deltaTime;
            UpdateText();
        }
    }

    #endregion Public Methods

    #region Private Methods

    void UpdateText()
    {
        if (charactersPerSecond > 0)
        {
            UpdateCharacters();
        }
        else if (wordsPerSecond > 0)
        {
            UpdateWords();
        }
    }

    bool onFirstLineEndedPlayed = false;

    void UpdateCharacters()
    {
		int totalCharacters = text.textInfo.characterCount;

		// For example, 0.5 s at 40 characters per second reveals 20 characters, clamped to the
		// total.
		int currentCharacters = Mathf.Clamp((int)(dt * charactersPerSecond), 0, totalCharacters);
		text.maxVisibleCharacters = int.MaxValue;

		// Finishes once the last character's fade is complete. With 100 characters at 50 per
		// second and an animationTime of 0.5, all characters are reached at dt 2 and it finishes
		// at dt 2.5.
		if (dt >= currentCharacters / charactersPerSecond + animationTime) {
			text.maxVisibleCharacters = int.MaxValue;
			finished = true;
			t0 = 0f;
		}

		// Fires OnLineEnded once, as soon as the revealed count covers the first line's
		// characters.
		if (!onFirstLineEndedPlayed && currentCharacters >= text.textInfo.lineInfo[0].characterCount)
		{
			onFirstLineEndedPlayed = true;
			MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.OnLineEnded();
		}
        
		// Regenerates the mesh so textInfo is current before the colours are written.
		text.ForceMeshUpdate();

        for (int i = 0; i < totalCharacters; i++) 
        {
			// Character i begins fading at i/cps and reaches full opacity animationTime later. For
			// example, at 50 cps with an animationTime of 0.5, character 10 at dt 0.45 gets
			// (0.45-0.2)/0.5 = 0.5, an alpha of about 127.
			float currentAlpha = Mathf.Clamp01((dt - i / charactersPerSecond) / (animationTime));

			Color32 color = new Color32((byte)(255f * text.color.r), (byte)(255f * text.color.g), (byte)(255f * text.color.b), (byte)(255f * currentAlpha));

			SetCharacterColor (i, color);
		}

		UpdateTextMesh();
    }

    void UpdateWords()
    {
		int totalWords = text.textInfo.wordCount;

		int currentWords = Mathf.Clamp((int)(dt * wordsPerSecond), 0, totalWords);
		// maxVisibleWords hides the words not yet reached, and only the revealed words are
		// recoloured below.
		text.maxVisibleWords = currentWords;

		// For example, 10 words at 5 per second finish at dt 2.5 with an animationTime of 0.5.
		if (dt >= totalWords / wordsPerSecond + animationTime)
		{
			text.maxVisibleWords = int.MaxValue;
			finished = true;
			t0 = 0;
		}

		if (!onFirstLineEndedPlayed && currentWords >= text.textInfo.lineInfo[0].wordCount)
		{
			onFirstLineEndedPlayed = true;
            MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.OnLineEnded();
		}

        for (int i = 0; i < currentWords; i++) 
        {
            float currentAlpha = Mathf.Clamp01((dt - i / wordsPerSecond) / animationTime);
			Color32 color = new Color32((byte)(255f * text.color.r), (byte)(255f * text.color.g), (byte)(255f * text.color.b), (byte)(255f * currentAlpha));

            int firstChar = text.textInfo.wordInfo[i].firstCharacterIndex;
            int lastChar = text.textInfo.wordInfo[i].lastCharacterIndex;
            for (int j = firstChar; j <= lastChar; j++)
            {
                SetCharacterColor(j, color);
            }
        }

		UpdateTextMesh();
	}

	/// <summary>
	/// Stores the colour on the character info. For a visible glyph it also writes the colour into
	/// the four vertices of that glyph's quad in its material's mesh, then pushes the vertex
	/// colours to the mesh.
	/// </summary>
	private void SetCharacterColor(int currentCharacter, Color32 color) {
		var textInfo = text.textInfo;

		var materialIndex = textInfo.characterInfo[currentCharacter].materialReferenceIndex;
		var colors = textInfo.meshInfo [materialIndex].colors32;
		var vertexIndex = textInfo.characterInfo [currentCharacter].vertexIndex;

		textInfo.characterInfo[currentCharacter].color = color;

		if (textInfo.characterInfo[currentCharacter].isVisible) {
			colors [vertexIndex + 0] = color;
			colors [vertexIndex + 1] = color;
			colors [vertexIndex + 2] = color;
			colors [vertexIndex + 3] = color;
		}

		text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
	}

	private void UpdateTextMesh() {
		text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

	}

    #endregion Private Methods
}
