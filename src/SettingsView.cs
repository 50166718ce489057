/*
 * Runs the pause screen and the options screen, and moves between them with fades. Show picks one
 * of two paths. In game, the pause panel fades in over a desaturated scene and shows story
 * progress. From the menu, the options panel opens directly. Every slider and button listener
 * writes a value into Settings.Instance and then calls UpdateOptions, which pushes all settings
 * back into the controls, rebuilds keyboard navigation and focuses a chosen control. All fades
 * share one alphaTween and go through StartSingleCoroutine, so only one fade runs at a time; a
 * chained transition starts its next fade from the onEnd callback of the previous one.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;
using UnityEngine.EventSystems;
using EasyMobile;
using TMPro;

public class SettingsView : MonoBehaviour {

	//Screen/transition constants
	public GameObject pausePanel;
	public GameObject optionsPanel;
	public CanvasGroup pausePanelCanvasGroup;
	public CanvasGroup optionsPanelCanvasGroup;

	//Controls:
	public Slider sfxVol;
	public Slider musicVol;
	public Slider textSpeed;
	public Slider paragraphSpeed;
	public Button muteOn;
	public Button muteOff;
	public Button windowedOn;
	public Button windowedOff;
	public Button contrastOn;
	public Button contrastOff;
	public Button resPrev;
	public Button resNext;
	public Button showGameInfoOn;
	public Button showGameInfoOff;
	public Button showGameInfo2On;
	public Button showGameInfo2Off;
	public Button analyticsOn;
	public Button analyticsOff;
	public Button achievements;

	//Texts:
	public TextMeshProUGUI resolution;
	public TextMeshProUGUI desc;
	public TextMeshProUGUI perc;
	public Image percBar;

	//Background
	public Image optionsPanelBackground;

	//Platform specific
	public GameObject resolutionPanel;
	public GameObject analyticsPanel;

	//Effects
	PostProcessingProfile postProcessingProfile;
	ColorGradingModel.Settings cgsettings;

	/// <summary>
	/// Replaces the UI camera's profile with a copy, so the saturation edits made by SetSaturation
	/// change only that copy and not the shared profile asset. Without a profile,
	/// postProcessingProfile stays null and SetSaturation does nothing.
	/// </summary>
	void Awake() {
		PostProcessingBehaviour ppb = Main.Instance.gameState.uiCamera.GetComponent<PostProcessingBehaviour>();
		if(ppb.profile == null) return;
		ppb.profile = Instantiate (ppb.profile);
		postProcessingProfile = ppb.profile;
		cgsettings = postProcessingProfile.colorGrading.settings;
	}

	public GameObject[] ingameBackgrounds;
	public CanvasGroup ingameBackgroundCanvasGroup;
	public Button resumeButton;
	public Button optionsBackButton;

	/// <summary>
	/// The controls are synced before any listener exists, so writing slider values in this first
	/// UpdateOptions cannot echo back into Settings. Each listener then stores its value and passes
	/// UpdateOptions the control that should take focus next.
	/// </summary>
	void Start () {
		UpdateOptions( );
		//init listeners
		sfxVol.onValueChanged.AddListener((float val) => {
			Settings.Instance.sfxVolume = val;
			UpdateOptions (sfxVol);
		});
		musicVol.onValueChanged.AddListener((float val) => {
			Settings.Instance.musicVolume = val;
			UpdateOptions (musicVol);
		});

		textSpeed.onValueChanged.AddListener((float val) => {
			Settings.Instance.textSpeed = val;
			UpdateOptions (textSpeed);
		});
		paragraphSpeed.onValueChanged.AddListener((float val) => {
			Settings.Instance.paragraphSpeed = val;
			UpdateOptions (paragraphSpeed);
		});

		// UpdateOptions makes the button for the current state non-interactable, so focus moves to
		// its partner button, which is the one still clickable.
		muteOn.onClick.AddListener( () => {
			Settings.Instance.muteSound = true;
			UpdateOptions (muteOff);
		});
		muteOff.onClick.AddListener( () => {
			Settings.Instance.muteSound = false;
			UpdateOptions (muteOn);
		});
		windowedOn.onClick.AddListener( () => {
			Settings.Instance.windowed = true;
			UpdateOptions (windowedOff);
		});
		windowedOff.onClick.AddListener( () => {
			Settings.Instance.windowed = false;
			UpdateOptions (windowedOn);
		});
		contrastOn.onClick.AddListener( () => {
			Settings.Instance.contrast = true;
			UpdateOptions (contrastOff);
		});
		contrastOff.onClick.AddListener( () => {
			Settings.Instance.contrast = false;
			UpdateOptions (contrastOn);
		});
		// Only the index changes here; UpdateOptions reads s.resolutions at the new index and
		// shows that entry.
		resPrev.onClick.AddListener( () => {
			Settings.Instance.resolution--;
			UpdateOptions (resPrev);
		});
		resNext.onClick.AddListener( () => {
			Settings.Instance.resolution++;
			UpdateOptions (resNext);
		});
		showGameInfoOn.onClick.AddListener( () => {
			Settings.Instance.showEmotionalStatesChanges = true;
			UpdateOptions (showGameInfoOff);
		});
		showGameInfoOff.onClick.AddListener( () => {
			Settings.Instance.showEmotionalStatesChanges = false;
			UpdateOptions (showGameInfoOn);
		});
		showGameInfo2On.onClick.AddListener( () => {
			Settings.Instance.showCosts = true;
			UpdateOptions (showGameInfo2Off);
		});
		showGameInfo2Off.onClick.AddListener( () => {
			Settings.Instance.showCosts = false;
			UpdateOptions (showGameInfo2On);
		});
		analyticsOn.onClick.AddListener( () => {
			// The off button sets Revoked, and UpdateOptions treats every status other than
			// Granted as off.
			Settings.Instance.consentGiven_Analytics = ConsentStatus.Granted;
			UpdateOptions (analyticsOff);
		});
		analyticsOff.onClick.AddListener( () => {
			Settings.Instance.consentGiven_Analytics = ConsentStatus.Revoked;
			UpdateOptions (analyticsOn);
		});

		// Changes made elsewhere, such as restoring defaults, rerun the parameterless overload,
		// which focuses the options back button.
		Settings.Instance.SettingsChangeDetected += UpdateOptions;

	}

	void UpdateOptions() {
		UpdateOptions (optionsBackButton);
	}
	/// <summary>
	/// The on/off pairs are complementary: exactly one button of each pair is interactable, and it
	/// is the one that would change the value. Passing null refreshes the controls but leaves the
	/// current selection alone.
	/// </summary>
	void UpdateOptions( Selectable objectToActivate ) {

		Settings s = Settings.Instance;

		sfxVol.value = s.sfxVolume;
		musicVol.value = s.musicVolume;
		textSpeed.value = s.textSpeed;
		paragraphSpeed.value = s.paragraphSpeed;
		muteOn.interactable = !s.muteSound;
		muteOff.interactable = s.muteSound;
		windowedOn.interactable = !s.windowed;
		windowedOff.interactable = s.windowed;
		contrastOn.interactable = !s.contrast;
		contrastOff.interactable = s.contrast;
		showGameInfoOn.interactable = !s.showEmotionalStatesChanges;
		showGameInfoOff.interactable = s.showEmotionalStatesChanges;
		showGameInfo2On.interactable = !s.showCosts;
		showGameInfo2Off.interactable = s.showCosts;
		analyticsOn.interactable = (s.consentGiven_Analytics != ConsentStatus.Granted);
		analyticsOff.interactable = (s.consentGiven_Analytics == ConsentStatus.Granted);

		// The stored entry is width then height; for example {1280, 720} is shown as "1280 x 720".
		int[] res = s.resolutions[s.resolution];
		resolution.text = string.Format ("{0} x {1}", res [0], res [1]);
		// The resolution row appears only in fullscreen on desktop. While it is hidden,
		// SetupNavigation also skips it, because that method ignores inactive rows.
		resolutionPanel.SetActive( !s.windowed && WanderlustPlatform.desktop);

		achievements.gameObject.SetActive(Achievements.AchievementsUISupported && InitializerData.Instance.product.enableAchievements);
		analyticsPanel.gameObject.SetActive( WanderlustPlatform.supportsAnalytics );

		// SetupNavigation must run after the interactable flags above are set, since it links only
		// interactable controls.
		if (WanderlustPlatform.keyboardControl) {
			SetupNavigation();

			if (objectToActivate) {
				Debug.Log ("[select] selected: " + objectToActivate.name);
				EventSystem.current.SetSelectedGameObject( objectToActivate.gameObject );
			}
		}

	}

	/** Keyboard navigation setup */
	void SetupNavigation() {

		// Each active child of the options panel's VerticalLayoutGroup that holds a Selectable
		// counts as one row. Left and right link neighbouring interactable controls within a row.
		// Up and down go to the first interactable control of the previous or next row, and are
		// null at the ends or when that row has none.
		Transform parent = optionsPanel.GetComponentInChildren<VerticalLayoutGroup>().transform;

		Selectable[] empty = new Selectable[0];

		List<Transform> behaviours = new List<Transform>();
		foreach (Transform childTransform in parent) {
			if (childTransform.gameObject.activeSelf && childTransform.GetComponentInChildren<Selectable>() != null) {
				behaviours.Add (childTransform);
			}
		}
		for (int i=0; i<behaviours.Count; ++i) {
			Transform prev = i > 0 ? behaviours[i-1] : null;
			Transform current = behaviours[i];
			Transform next = i < behaviours.Count-1 ? behaviours[i+1] : null;

			// Passing false skips inactive descendants, while the row itself was already filtered
			// by activeSelf above.
			Selectable[] findPrev = prev ? prev.GetComponentsInChildren<Selectable>(false) : empty;
			Selectable[] thisCol = current.GetComponentsInChildren<Selectable>(false);
			Selectable[] findNext = next ? next.GetComponentsInChildren<Selectable>(false) : empty;

			findPrev = System.Array.FindAll (findPrev, (Selectable p) => { return p.interactable; });
			thisCol = System.Array.FindAll (thisCol, (Selectable p) => { return p.interactable; });
			findNext = System.Array.FindAll (findNext, (Selectable p) => { return p.interactable; });

			// Explicit mode means only these links are followed, instead of Unity's automatic
			// spatial navigation.
			for (int j = 0; j < thisCol.Length; ++j) {
				thisCol [j].navigation = new Navigation () {
					mode = Navigation.Mode.Explicit,
					selectOnLeft = j > 0 ? thisCol [j - 1] : null,
					selectOnRight = j < thisCol.Length - 1 ? thisCol [j + 1] : null,
					selectOnUp = findPrev.Length > 0 ? findPrev [0] : null,
					selectOnDown = findNext.Length > 0 ? findNext [0] : null
				};
			}
		}

	}

	/// <summary>
	/// The selection is cleared and the controls refresh without focus; the fade coroutine sets
	/// focus once the panel is fully visible.
	/// </summary>
	public void Show(bool ingame = true) {
		this.ingame = ingame;
		gameObject.SetActive (true);
		EventSystem.current.SetSelectedGameObject (null);
		UpdateOptions (null);
		if (ingame) {

			StoryDefinition storyDef = InitializerData.Instance.GetCurrentStory ();
			if( storyDef == null ) {
				desc.text = "Error: no active story";
			} else {
				// storyProgress is treated as a percentage: 50 gives prog 0.5, the text "50%" and
				// a half-filled bar.
				float prog = Player.Instance.playerState.storyProgress / 100f;
				desc.text = string.Format ("<i>{0}</i>\nby {1}", storyDef.Name, storyDef.Protagonist);
				perc.text = string.Format ("{0}%", Mathf.FloorToInt (prog * 100f));
				percBar.fillAmount = prog;
			}

			foreach (GameObject go in ingameBackgrounds)
				go.SetActive (true);

			pausePanel.SetActive (true);
			// The pause panel, the in-game background and the scene saturation all start at zero
			// here, so the fade below brings the first two in over a grey scene.
			pausePanelCanvasGroup.alpha = 0f;

			optionsPanel.SetActive (false);

			SetSaturation (0f);
			ingameBackgroundCanvasGroup.alpha = 0f;

			StartSingleCoroutine (AnimatePausePanel_ (0f, 1f, 0.5f, true));
		} else {
			foreach (GameObject go in ingameBackgrounds)
				go.SetActive (false);

			pausePanel.SetActive (false);
			optionsPanel.SetActive (true);
			// When opened from the menu, the options panel uses the last loaded image as its
			// background, if there is one.
			SetOptionsPanelBackgroundImage ();

			StartSingleCoroutine (AnimateOptionsPanel_ (0f, 1f, 0.5f));
		}
	}

	public void ShowAchievements() {
		Achievements.ShowUI ();
	}

	void SetOptionsPanelBackgroundImage() {
		if (optionsPanelBackground == null)
			return;
		if (WanderlustAssets.GetLastLoadedImage () != null) {
			optionsPanelBackground.sprite = WanderlustAssets.GetLastLoadedImage ().Sprite;
		}
	}
		
	/// <summary>
	/// The shared tween is stepped with Time.unscaledDeltaTime, so the fade ignores Time.timeScale.
	/// The final alpha is written exactly after the loop, and currentCoroutine is cleared before
	/// onEnd, so a fade chained from onEnd through StartSingleCoroutine does not stop this one.
	/// </summary>
	System.Collections.IEnumerator AnimatePausePanel_(float from, float to, float time, bool animateIngameBackground, System.Action onEnd = null) {
		alphaTween.Tween( from, to, time );
		while (alphaTween.tweening) {
			alphaTween.Loop (Time.unscaledDeltaTime);
			if (alphaTween.tweening) {
				pausePanelCanvasGroup.alpha = alphaTween.currentValue;
				if (animateIngameBackground) {
					ingameBackgroundCanvasGroup.alpha = alphaTween.currentValue;
				}
			}
			yield return wait;
		}
		pausePanelCanvasGroup.alpha = to;
		if (animateIngameBackground) {
			ingameBackgroundCanvasGroup.alpha = to;
		}
		currentCoroutine = null;

		if (onEnd != null)
			onEnd ();

		// Only a fade-in moves keyboard focus to the resume button.
		if (to == 1f && WanderlustPlatform.keyboardControl) {
			Debug.Log ("[select] selected: " + resumeButton.name);
			EventSystem.current.SetSelectedGameObject( resumeButton.gameObject );
		}

	}

	Coroutine currentCoroutine = null;
	/// <summary>
	/// Stopping the running fade first keeps two coroutines from driving the shared alphaTween at
	/// once; the next fade restarts the tween with its own Tween call.
	/// </summary>
	void StartSingleCoroutine( IEnumerator coroutine ) {
		if (currentCoroutine != null)
			StopCoroutine (currentCoroutine);

		currentCoroutine = StartCoroutine (coroutine);
	}

	/// <summary>
	/// Works like AnimatePausePanel_ for the options panel, and on a fade-in focuses the back
	/// button.
	/// </summary>
	System.Collections.IEnumerator AnimateOptionsPanel_(float from, float to, float time, System.Action onEnd = null) {
		alphaTween.Tween( from, to, time );
		while (alphaTween.tweening) {
			alphaTween.Loop (Time.unscaledDeltaTime);
			if (alphaTween.tweening) {
				optionsPanelCanvasGroup.alpha = alphaTween.currentValue;
			}
			yield return wait;
		}
		optionsPanelCanvasGroup.alpha = to;

		if (onEnd != null)
			onEnd ();

		if (to == 1f && WanderlustPlatform.keyboardControl) {
			Debug.Log ("[select] selected: " + optionsBackButton.name);
			EventSystem.current.SetSelectedGameObject( optionsBackButton.gameObject );
		}

	}

	/// <summary>
	/// A coroutine cannot start on an inactive GameObject, so an already-inactive view is hidden
	/// immediately instead of faded.
	/// </summary>
	public void Hide() {
		if (this.gameObject.activeSelf) {
			StartSingleCoroutine (AnimatePausePanel_ (1f, 0f, 0.5f, true, HideNow));
		} else {
			HideNow ();
		}
	}

	/// <summary>
	/// Full saturation undoes the desaturation applied by Show.
	/// </summary>
	public void HideNow() {
		this.gameObject.SetActive (false);
		pausePanel.SetActive (false);
		optionsPanel.SetActive (false);
		SetSaturation (1f);
	}

	/// <summary>
	/// The color grading settings are a struct, so they are copied, edited and assigned back;
	/// re-reading them first keeps other grading values current.
	/// </summary>
	void SetSaturation(float s) {
		if (postProcessingProfile != null) {
			cgsettings = postProcessingProfile.colorGrading.settings;
			cgsettings.basic.saturation = s;
			postProcessingProfile.colorGrading.settings = cgsettings;
		}
	}

	/// <summary>
	/// With keyboard control, the held input is reset before keyboard navigation over the story
	/// choices is refreshed.
	/// </summary>
	public void OnClickResumeButton() {
		Main.Instance.paused = false;
		if (WanderlustPlatform.keyboardControl) {
			Input.ResetInputAxes();
			KeyboardNavigationManager.Instance.OnChoiceRefreshed ();
		}
	}
	public void OnClickRestartButton() {
		Main.Instance.Restart (false);
	}
	/// <summary>
	/// The in-game background is not faded (false). Only after the pause panel is gone are the
	/// panels swapped, the controls refreshed and the options panel faded in from zero.
	/// </summary>
	public void OnClickOptionsButton() {
		StartSingleCoroutine (AnimatePausePanel_ (1f, 0f, 0.5f, false, () => {
			pausePanel.SetActive(false);
			optionsPanel.SetActive(true);
			UpdateOptions();
			SetOptionsPanelBackgroundImage();
			optionsPanelCanvasGroup.alpha = 0f;
			StartSingleCoroutine (AnimateOptionsPanel_ (0f, 1f, 0.5f));
		} ));
	}
	/// <summary>
	/// In game, Back returns to the pause panel; otherwise the view closes and hands control back
	/// to the intro view.
	/// </summary>
	public void OnClickOptionsBackButton() {
		if (ingame) {
			StartSingleCoroutine (AnimateOptionsPanel_ (1f, 0f, 0.5f, () => {
				optionsPanel.SetActive(false);
				pausePanel.SetActive(true);
				pausePanelCanvasGroup.alpha = 0f;
				StartSingleCoroutine (AnimatePausePanel_ (0f, 1f, 0.5f, false));
			} ));
		} else {
			StartSingleCoroutine (AnimateOptionsPanel_ (1f, 0f, 0.5f, () => {
				HideNow();
				Main.Instance.gameIntroView.BackFromOptions();
			} ));

		}
	}
	/// <summary>
	/// Resets the settings to defaults, applies them, then resyncs the controls and focus.
	/// </summary>
	public void OnClickOptionsRestoreSettingsButton() {
		Settings.Instance.SetDefaults ();
		Settings.Instance.ApplySettings (false, true);
		UpdateOptions ();
	}
	public void OnClickQuitButton() {
		Main.Instance.Quit();
	}

	/// <summary>
	/// One tween is shared by both panel fades, which is why StartSingleCoroutine allows only one
	/// fade at a time.
	/// </summary>
	private FloatTween alphaTween = new FloatTween();
	private WaitForEndOfFrame wait = new WaitForEndOfFrame();
	/// <summary>
	/// Set by Show and read by OnClickOptionsBackButton to choose where Back leads.
	/// </summary>
	private bool ingame = true;
}
