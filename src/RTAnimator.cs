/*
 * Plays a one-shot animation of position offset, scale, rotation, color, alpha and canvas group
 * alpha through an SLayout on the same object. Animate first snaps the layout to the starting
 * values. It then either hands the target values to SLayout.Animate at once or waits for the next
 * story line end event. The completion callback runs onComplete, enables listed objects and can
 * trigger other animators by id. The static Animate plays every enabled animator with a matching
 * id on an object and its children.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class RTAnimator : UIMonoBehaviour
{
    [Header("animation")]
    public float animDuration = 0.5f;
    public float animDelay;
	
	/// <summary>
	/// Offsets are relative to the layout position captured in Awake.
	/// </summary>
	public float offsetx;
	public float offsety;
	public float targetOffsetX;
	public float targetOffsetY;
    
    public float rotation;
    public float targetRotation;
    
	public float scale = 1.0f;
	public float targetScale = 1.0f;
    
	public Action onComplete;
    public string id;
    public bool useInitialColor = true;
    public Color initialColor = Color.white;
    private Color targetColor;
    public float initialAlpha = 1.0f;
    public float initialGroupAlpha = 1.0f;
    public float targetGroupAlpha = 1.0f;
    public bool playOnAwake;
    public bool useInitialAlpha;
    public bool useGroupAlpha;
    public bool originTopLeft = true;
    public bool waitForStoryLineEnd = false;

    public GameObject[] enableOnEnd = new GameObject[0];

    public string playEventOnComplete = "";
	
	private CanvasGroup canvasGroup;
	
	public static void Animate (GameObject obj, string name)
	{
		// Searches obj and its active children; disabled animators are skipped.
		var anims = obj.GetComponentsInChildren<RTAnimator>();
		foreach (RTAnimator anim in anims)
		{
			if (anim.id == name && anim.enabled)
			{
				anim.Animate();
			}
		}
	}
	
	private SLayout _layout;
	private Graphic _graphic;
	private float init_x;
	private float init_y;

	void Awake ()
	{
        _layout = GetComponent<SLayout>();
        _graphic = GetComponent<Graphic>();
        // The graphic's color at wake time is the color and alpha animated toward. Without a
        // graphic, initialColor is used.
        targetColor = _graphic ? _graphic.color : initialColor;

        if (!_layout)
        {
            _layout = gameObject.AddComponent<SLayout>();
        }
        _layout.originTopLeft = originTopLeft;

		canvasGroup = GetComponent<CanvasGroup>();
		
		// A canvas group is added only when group alpha is animated; an existing one is used as it
		// is.
		if (useGroupAlpha && !canvasGroup)
		{
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}

		// The layout position at wake time is the base for the start offsets.
		init_x = _layout.x;
		init_y = _layout.y;
	}

    void Start ()
    {
        if (playOnAwake)
        {
            Animate();
        }
    }

    public bool animating { get { return _layout.isAnimating; } }

	public void Animate ()
	{
        if (_layout == null)
        {
            Debug.LogError("Trying to play animation on not initialized object: " + name);
            return;
        }

        Debug.LogFormat("Playing rtanim {0} on object {1}", id, name);
		// An axis moves only when its start and target offsets differ. For example, init_x 100,
		// offsetx -50 and targetOffsetX 0 start x at 50, and the end callback sets it to
		// 50-(-50-0) = 100.
		if (targetOffsetX != offsetx)
		{
			_layout.x = init_x + offsetx;
		}
		if (targetOffsetY != offsety)
		{
			_layout.y = init_y + offsety;
		}
        _layout.scale = scale;
        _layout.rotation = rotation;
        if (useInitialColor)
        {
            _layout.color = initialColor;
        }
        if (useInitialAlpha)
        {
            _layout.alpha = initialAlpha;
        }
		if (useGroupAlpha)
		{
			_layout.groupAlpha = initialGroupAlpha;
			canvasGroup.alpha = initialGroupAlpha;
            Debug.Log("rtanim set canvasgroup alpha to " + initialGroupAlpha);
		}
		
        // Removing before adding keeps a single subscription when Animate is called repeatedly.
        if (waitForStoryLineEnd)
        {
            Main.Instance.gameState.storyLayout.contentManager.onStoryLineEnd -= AnimateToTargets;
            Main.Instance.gameState.storyLayout.contentManager.onStoryLineEnd += AnimateToTargets;
        }
        else
        {
            AnimateToTargets();
        }
    }

    private void OnDestroy()
    {
        // Each link is checked because the game state may already be torn down when this object is
        // destroyed.
        if (Main.isInitialized && Main.Instance != null && Main.Instance.gameState != null && Main.Instance.gameState.storyLayout != null && Main.Instance.gameState.storyLayout.contentManager != null)
        {
            Main.Instance.gameState.storyLayout.contentManager.onStoryLineEnd -= AnimateToTargets;
        }
    }

    private void AnimateToTargets()
    {
        // The handler unsubscribes itself, so it runs for one story line end only.
        if (waitForStoryLineEnd)
        {
            Main.Instance.gameState.storyLayout.contentManager.onStoryLineEnd -= AnimateToTargets;
        }
        var delay = this.animDelay;
        // Passes the duration, the delay, a callback assigning the target values, and a completion
        // callback to the layout.
        _layout.Animate(this.animDuration, delay, () => {
            if (this.targetOffsetX != this.offsetx)
            {
                // Subtracting the start offset minus the target moves the axis from its start
                // offset to the target. For example, a start offset of 30 and a target of 0 moves
                // it back by 30.
                _layout.x -= (this.offsetx - this.targetOffsetX);
            }
            if (this.targetOffsetY != this.offsety)
            {
                _layout.y -= (this.offsety - this.targetOffsetY);
            }
            _layout.scale = this.targetScale;
            _layout.rotation = this.targetRotation;
            if (this.useInitialColor)
            {
                _layout.color = this.targetColor;
            }
            if (this.useInitialAlpha)
            {
                // The alpha target is the alpha of targetColor, captured in Awake.
                _layout.alpha = this.targetColor.a;
            }
            if (this.useGroupAlpha)
            {
                _layout.groupAlpha = this.targetGroupAlpha;
            }

        }, () => {
            if (this.onComplete != null) {
                this.onComplete();
            }
            foreach (var go in this.enableOnEnd)
            {
                go.SetActive(true);
            }
            // An empty event name triggers nothing. Otherwise, matching animators on this object
            // and its children play, which can chain animations.
            if (this.playEventOnComplete != "")
            {
                RTAnimator.Animate(this.gameObject, this.playEventOnComplete);
            }
        });
    }
}
