/*
 * Fills in and plays the story title card. Awake finds the child stamps and makes the screen fully
 * transparent. Show resets each stamp and reads the current story definition from InitializerData
 * to set the background colour, title, art, attribution and location. It then activates the
 * object, runs the "start" animation and plays the start sound. Continue runs the "end" animation.
 */
using UnityEngine;
using TMPro;

public class StoryIntroScreen : MonoBehaviour {

	CanvasGroup canvasGroup;

	public TextMeshProUGUI title;
	public TextMeshProUGUI location;
	public UnityEngine.UI.Image img;
    public UnityEngine.UI.Image bkg;
    public TextMeshProUGUI attributionText;

    Stamp[] stamps;

	void Awake() {
        stamps = GetComponentsInChildren<Stamp>();
		canvasGroup = GetComponent<CanvasGroup>();
        stamps = GetComponentsInChildren<Stamp>();
        canvasGroup.alpha = 0f;
	}

	public float alpha {
		get {
			return canvasGroup.alpha;
		}
	}

	public void Show() {

		Debug.Log ("StoryIntroScreen.Show");
        foreach (var s in stamps)
        {
            s.Init();
        }

		var def = MonoSingleton<InitializerData>.Instance.GetCurrentStory ();

        bkg.color = def.titlePage__color;
		
		title.text = def.titlePage__Name;

        // The image, attribution and location are set only when the art asset loads. If the load
        // returns null, those fields keep whatever they showed before.
        var wrapper = WanderlustAssets.LoadAsset<ImageWrapper>(ResourceGroup.ArtTitles, def.titlePage__Image+".asset", true);
		if (wrapper != null) 
		{
			this.img.sprite = wrapper.Sprite;
            // titlePage__imageAlpha is on a 0–255 scale, so a value of 128 gives an alpha of about
            // 0.5.
            this.img.color = new Color(1f, 1f, 1f, def.titlePage__imageAlpha / 255f);
            attributionText.text = GameState.GetAttributionString(wrapper.Attribution, true);
			location.text = def.storyChooser__Location.ToUpper ();
		}

        if (WanderlustPlatform.keyboardControl)
        {
            // Under keyboard control, the first Button under the canvas group gets focus so it can
            // be pressed without a pointer.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(canvasGroup.GetComponentInChildren<UnityEngine.UI.Button>().gameObject);
        }

        gameObject.SetActive(true);
		
		RTAnimator.Animate (gameObject, "start");
		
		MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent ("event:/ui/story-start", true);
    }

	public void Continue() {
		RTAnimator.Animate (gameObject, "end");
	}
}
