/*
 * Full-screen overlay that covers the game during loading. Its CanvasGroup alpha follows a
 * FloatTween advanced with unscaled time, so fades keep running even when Time.timeScale is 0.
 * FadeIn and FadeOut set the game state's storyBlockedByUI, and their completion handlers clear it
 * again and unsubscribe. fadeEnabled records that the panel is covering: FadeIn or Show set it,
 * and Hide or a finished fade-out clear it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadePanel : MonoSingleton<FadePanel>
{
	private FloatTween alphaTween = new FloatTween ();
    private CanvasGroup canvasGroup;
    public GameObject loadingInfo;
    
    private bool fadeEnabled = false;
    
    private bool fadeOutLoadingProgress = true;
    
	public override void Init ()
	{
        canvasGroup = GetComponent<CanvasGroup>();
		alphaTween.OnChange += ChangeAlpha;
        loadingInfo.SetActive(false);
		// The panel starts fully covering.
		this.Show();
	}

	void ChangeAlpha (float currentValue)
	{
		canvasGroup.alpha = currentValue;
		// The loading progress fades along with the panel only in fade-out mode.
		if (fadeOutLoadingProgress) {
			MonoSingleton<Main>.Instance.HideProgress (currentValue);
		}
	}

	void Update ()
	{
		if (alphaTween.tweening) {
			alphaTween.Loop (Time.unscaledDeltaTime);
		}
	}

    /// <summary>
    /// Fade-in Operation
    /// </summary>
    public void FadeIn(bool isLoading = false)
    {

		// Ignores the call if a fade to 1 is already running or the panel is already opaque, and
		// also whenever fadeEnabled is set, for example after Show.
		if(
			(alphaTween.tweening && alphaTween.targetValue == 1f) 
			||
			(!alphaTween.tweening && canvasGroup.alpha == 1f)
		) {
			return;
		}

        if(fadeEnabled)
        {
            return;
        }
        

        this.loadingInfo.SetActive(isLoading);

        Debug.Log("[fadepanel] fade in");

        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = true;


        alphaTween.OnComplete += FadeIn_Complete;

        

        this.fadeOutLoadingProgress = false;

		AnimationCurve ac = AnimationCurve.EaseInOut(0, canvasGroup.alpha, 1f, 1f);
        alphaTween.Tween(canvasGroup.alpha, 1, 1.0f, ac);


        fadeEnabled = true;
    }


    public void FadeIn_Complete()
    {
        alphaTween.OnComplete -= FadeIn_Complete;
        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = false;
    }


    public bool IsFading
    {
    	get {
    		return alphaTween.tweening;
    	}
    }

    public bool IsFadeEnabled
    {
        get
        {
            return fadeEnabled;
        }
    }

    /// <summary>
    /// Fade-out operation
    /// </summary>
    public void FadeOut(bool fadeOutLoadingProgress = true)
    {
        Debug.Log("[fadepanel] fade out? " + fadeOutLoadingProgress);
        // Ignores the call if a fade to 0 is already running or the panel is already clear. Unlike
        // FadeIn, it does not check fadeEnabled, which stays set until the fade finishes.
        if(
			(alphaTween.tweening && alphaTween.targetValue == 0f) 
			||
			(!alphaTween.tweening && canvasGroup.alpha == 0f)
		) {
			return;
		}

        Debug.Log("[fadepanel] fade out");

        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = true;


        alphaTween.OnComplete += FadeOut_Complete;


        this.fadeOutLoadingProgress = fadeOutLoadingProgress;


		AnimationCurve ac = AnimationCurve.EaseInOut(0, canvasGroup.alpha, 1f, 0f);
        alphaTween.Tween(0, 1.0f, ac);
    }

    private void FadeOut_Complete()
    {
        
        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = false;
        alphaTween.OnComplete -= FadeOut_Complete;
        this.fadeEnabled = false;
    }

    private void Fade_Complete()
    {
        alphaTween.OnComplete -= Fade_Complete;
        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = false;
    }

    /// <summary>
    /// Covers at once with no tween and leaves the loading progress alone; does nothing while
    /// fadeEnabled is set.
    /// </summary>
    public void Show(bool isLoading = false )
    {
        if(fadeEnabled)
        {
            return;
        }

        fadeEnabled = true;

        Debug.Log("[fadepanel] show");

        this.loadingInfo.SetActive(isLoading);

        this.fadeOutLoadingProgress = false;

		ChangeAlpha(1f);
    }

    /// <summary>
    /// Stops any fade and clears at once. Setting fadeOutLoadingProgress first makes ChangeAlpha(0)
    /// also hide the progress, unless hideLoadingProgress is false.
    /// </summary>
    public void Hide(bool hideLoadingProgress = true)
    {
        Debug.Log("[fadepanel] hide");

        this.alphaTween.Stop();
        this.fadeEnabled = false;

        this.fadeOutLoadingProgress = hideLoadingProgress;


        ChangeAlpha(0f);
    }
}
