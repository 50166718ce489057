/*
 * Fades a map label in and out. Its own fade value, myAlpha, comes from a FloatTween looped in
 * Update and is multiplied each frame by the MapAttacher's alpha when there is one. Show and Hide
 * fade over one second, HideForever blocks any later Show, and on destroy the label removes itself
 * from the game state's widget map.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class DescriptionWidget : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	FloatTween alphaTween = new FloatTween();
	Vector3[] viewportCorners = new Vector3[4];

	public enum TextAlignment
	{
		left,right,top,bottom
	}

	#region Exposed for serialization
	private MapAttacher attacher;
	public EDescStyle style;

	public bool showIfNoChoicesOnScreen { get; private set; }
	
    private bool hiddenForever;

    public Transform textParent;

    public PathDesc myPathDesc;

    public bool disabled;

    private float myAlpha;

    public float pathPositionNormalized;
    #endregion

    private bool shown;

    public Vector2 latlon {
		get {
			return attacher.latlon;
		}
	}

	void Awake ()
	{
		alphaTween.OnChange += OnChangeAlpha;

		canvasGroup = GetComponent<CanvasGroup> ();
		if (canvasGroup == null) {
			canvasGroup = gameObject.AddComponent<CanvasGroup> ();
		}
        canvasGroup.alpha = myAlpha = 0f;

		attacher = GetComponent<MapAttacher> ();

		// Awake already sets shown, so a later non-fast Init call to Show returns at once unless
		// the label was hidden in between.
		Show ();
	}
	
	void OnChangeAlpha (float t)
	{
		myAlpha = t;
	}

	public void Init (Color col, Vector2 latlon, bool showIfNoChoicesOnScreen, bool fast = false)
	{
		this.showIfNoChoicesOnScreen = showIfNoChoicesOnScreen;

		if(attacher) {
			attacher.Init (latlon);
		}

		if (fast) {
            // fast jumps straight to the target alpha, which is half for disabled labels.
            alphaTween.Stop();
            myAlpha = disabled ? 0.5f : 1f;
		} else {
			Show ();
		}

		var pm = MonoSingleton<Main>.Instance.gameState.GetComponent<PathMovement>();
		if(pm) {
			pm.InitOverlappingGuard();
		}

	}

	public void Show ()
	{
		
		if (hiddenForever || shown) {
			return;
		}
        shown = true;
		alphaTween.Stop ();
        // Starts from a tiny non-zero value, applied at once by Update, then eases over one second
        // to 1, or to 0.5 when disabled.
        myAlpha = Mathf.Max(myAlpha, 0.001f);
		Update ();

		AnimationCurve ac = AnimationCurve.EaseInOut (0, 0f, 1f, 1f);
        alphaTween.Tween (myAlpha, disabled? 0.5f: 1f, 1f, ac);

	}

    public void HideFast()
    {
        alphaTween.Stop();
        myAlpha = 0;

        shown = false;
    }

    public void HideForever ()
	{
        HideFast();
		hiddenForever = true;
	}

	public void Hide ()
	{
		if(!shown) {
			return;
		}

		shown = false;
        alphaTween.Stop();

        alphaTween.Tween(myAlpha, 0f, 1f);
	}
	
	public Rect GetRectangleInViewportSpace()
	{
		return ((RectTransform)transform).GetRectInViewportSpace (attacher.mapUICam, viewportCorners);
	}

	void OnDestroy()
	{
		if (MonoSingleton<Main>.isInitialized && MonoSingleton<Main>.Instance != null) {

			var map = MonoSingleton<Main>.Instance.gameState.DescriptionWidgets;

			// Looks the entry up by value; if the widget is missing, the default pair's key is
			// null and nothing is removed.
			string key = map.FirstOrDefault (m => m.Value == this).Key;
			if(key != null) {
				map.Remove(key);
			}

		}		
	}

	void Update ()
	{
		if (alphaTween.tweening) {
			alphaTween.Loop ();
		}

        if(attacher)
        {
		    canvasGroup.alpha = myAlpha * attacher.GetAlpha();
        }
        else
        {
            canvasGroup.alpha = myAlpha;
        }
	}
}
