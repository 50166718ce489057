/*
 * Briefly tints a TextMeshPro text or an Image with the palette's "highlight" colour, plus any
 * extra graphics, when its value changes. Add attaches the component to the watched element and
 * records its starting text or fill amount. In automatic mode, Update compares the element against
 * that value every frame and calls Notify on a change; with AddManual, only outside calls to
 * Notify start the glow. Notify opens a one-second window during which UpdateNotifier fades from
 * the highlight back to the base colour, and HideNotifier then restores the saved colours.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * Notifies the value of a Text or image is changed. 
 * call .Add to start.
 */
public class SimpleNotifier : UIMonoBehaviour {

	//Text/Image in focus
	TextMeshProUGUI myText;
	Image myImage;
	//Other objects to animate
	Graphic[] myObjs;
	//Manual or automatic activation?
	bool manual;

	//Internal state
	string oldValue = "";
	/// <summary>
	/// While a glow runs, the base colours are saved only once, when it starts.
	/// </summary>
	bool notifierEnabled;
	float timeStarted;
	float timeToStop;
	float oldFrac;

	//Colors
	Color myTextColor, myImageColor, lastAppliedTextColor, lastAppliedImageColor;
	/// <summary>
	/// The lastApplied values hold the colours this component last wrote, so a colour that other
	/// code changes during a glow can be detected and adopted as the new base.
	/// </summary>
	Color[] myObjsColor, lastAppliedObjsColor;

	public static SimpleNotifier Add( TextMeshProUGUI text, params Graphic[] objs ) {
		SimpleNotifier n = text.gameObject.AddComponent<SimpleNotifier>();
		n.Init( text, objs );
		return n;
	}
	public static SimpleNotifier Add( Image img, params Graphic[] objs ) {
		SimpleNotifier n = img.gameObject.AddComponent<SimpleNotifier>();
		n.Init( img, objs );
		return n;
	}
	/// <summary>
	/// Fill changes are not watched; the glow starts only when the caller invokes Notify.
	/// </summary>
	public static SimpleNotifier AddManual( Image img, params Graphic[] objs ) {
		SimpleNotifier n = img.gameObject.AddComponent<SimpleNotifier>();
		n.Init( img, objs );
		n.manual = true;
		return n;
	}

	void Init( TextMeshProUGUI text, Graphic[] objs ) {
		myText = text;
		myObjs = objs;
		myObjsColor = new Color[ objs.Length ];
		lastAppliedObjsColor = new Color[ objs.Length ];
		oldValue = text.text;
	}
	void Init( Image img, Graphic[] objs ) {
		myImage = img;
		myObjs = objs;
		myObjsColor = new Color[ objs.Length ];
		lastAppliedObjsColor = new Color[ objs.Length ];
		oldFrac = img.fillAmount;
	}


	/// <summary>
	/// The progress t runs from 0 to 1 and is eased by cos(t·π/2): 0 gives 1 (full highlight), 0.5
	/// about 0.71, and 1 gives 0 (base colour). The blend is computed before the base colours are
	/// refreshed, so an outside colour change shows from the next frame. Every extra graphic
	/// receives the same blended colour c.
	/// </summary>
	void UpdateNotifier( float t ) {

		Color hl = MonoSingleton<Palettes>.Instance.GetColor("highlight");
		t = Mathf.Cos( t * Mathf.PI / 2f );
		Color c = Color.Lerp( (myText?myTextColor:myImageColor), hl, t );

		if (myText != null && myText.color != lastAppliedTextColor)
			myTextColor = myText.color;
		if (myImage != null && myImage.color != lastAppliedImageColor)
			myImageColor = myImage.color;
		for (int i = 0; i < myObjs.Length; i++)
			if (myObjs [i].color != lastAppliedObjsColor [i])
				myObjsColor [i] = myObjs [i].color;

		if (myText != null) myText.color = lastAppliedTextColor = c;
		if (myImage != null) myImage.color = lastAppliedImageColor = c;
		for (int i = 0; i < myObjs.Length; i++)
			myObjs [i].color = lastAppliedObjsColor[i] = c;

	}
	void HideNotifier() {
		notifierEnabled = false;

		if (myText != null) myText.color = myTextColor;
		if (myImage != null) myImage.color = myImageColor;
		for (int i = 0; i < myObjs.Length; i++)
			myObjs [i].color = myObjsColor [i];
	}

	/// <summary>
	/// A repeat call during a glow only restarts the timer, so the saved base colours stay the ones
	/// from before the glow. Recording the current value keeps Update from firing again on the same
	/// change.
	/// </summary>
	public void Notify() {
		
		if (!notifierEnabled) {
			notifierEnabled = true;

			if (myText != null) myTextColor = lastAppliedTextColor = myText.color;
			if (myImage != null) myImageColor = lastAppliedImageColor = myImage.color;
			for (int i = 0; i < myObjs.Length; i++)
				myObjsColor [i] = lastAppliedObjsColor [i] = myObjs [i].color;
				
		}
		timeStarted = Time.time;
		// The window is one second of scaled Time.time.
		timeToStop = timeStarted + 1f;

		if (myText != null)
			oldValue = myText.text;

		if (myImage != null)
			oldFrac = myImage.fillAmount;

	}

	void Update() {
		if (!manual) {
			if (myText != null && myText.text != oldValue)
				Notify();
			if (myImage != null && myImage.fillAmount != oldFrac)
				Notify();
		}
		if (notifierEnabled) {
			if (Time.time < timeToStop)
				UpdateNotifier( (Time.time - timeStarted) / (timeToStop - timeStarted) );
			else
				HideNotifier();
		}
	}

}
