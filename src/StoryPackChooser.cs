/*
 * Runs the story-pack selection screen that comes before a story starts. When ShouldShowChooser is
 * false, the Show coroutine writes the first pack's story and id into InitializerData and returns.
 * Otherwise it fades, activates the singleton, calls Create, and waits until StartPack sets
 * completed. Create picks a pack and calls SelectPack, which runs SelectPack_ to refill the info
 * panel, rebuild the pack list with CreatePacks and pan the background map. Whether a pack is
 * listed depends on IsValid and on the completion tags kept in Settings.specialTags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryPackChooser : MonoSingleton<StoryPackChooser>
{
    public LayoutGroup packs;
    public TextMeshProUGUI infoTitle, infoText;
    public Button startButton;
    public Image bkgMap, storyMap;
    public Sprite buttonIcon;
    public CanvasGroup canvasGroup;

    StorypackDefinition selectedPack;
    bool completed;
    bool selecting;

    /// <summary>
    /// Returns true when at least one valid pack still lacks its completion tag in specialTags.
    /// </summary>
    public static bool NewStoriesAvailable()
    {
        var defs = MonoSingleton<InitializerData>.Instance.product.storyPacks.storypackDefinitions;
        return defs.Where(p => IsValid(p) && !MonoSingleton<Settings>.Instance.specialTags.Contains(p.completionTag)).ToArray().Length > 0;
    }

    /// <summary>
    /// The chooser appears only after the first defined pack is completed and more than one pack
    /// passes IsValid. For example, two valid packs with the first one incomplete give false. defs
    /// must hold at least one entry.
    /// </summary>
    public static bool ShouldShowChooser()
    {
        var defs = MonoSingleton<InitializerData>.Instance.product.storyPacks.storypackDefinitions;
        var firstPackCompleted = MonoSingleton<Settings>.Instance.specialTags.Contains(defs[0].completionTag);
        return defs.Where(p => IsValid(p)).ToArray().Length > 1 && firstPackCompleted;
    }

    public static IEnumerator Show()
    {
        Debug.Log("[storypackchooser] show called");
        var defs = MonoSingleton<InitializerData>.Instance.product.storyPacks.storypackDefinitions;

        if (!ShouldShowChooser()) 
        {
            // Both chosenStoryId and initialStoryId receive the first pack's initial story.
            MonoSingleton<InitializerData>.Instance.chosenStoryId = MonoSingleton<InitializerData>.Instance.initialStoryId = defs[0].initialStoryId;
            MonoSingleton<InitializerData>.Instance.packId = defs[0].id;
            yield break;
        }

        MonoSingleton<FadePanel>.Instance.FadeIn(false);
        // Waits for the fade to finish before activating and building the chooser, so the rebuild
        // happens out of view.
        yield return new WaitWhile(() => MonoSingleton<FadePanel>.Instance.IsFading);

        // completed is reset before the wait below, so a true value left from an earlier run does
        // not end this wait at once.
        MonoSingleton<StoryPackChooser>.Instance.completed = false;
        MonoSingleton<StoryPackChooser>.Instance.gameObject.SetActive(true);
        MonoSingleton<StoryPackChooser>.Instance.Create();

        MonoSingleton<FadePanel>.Instance.FadeOut(true);

        // Blocks until StartPack sets completed.
        yield return new WaitUntil(() => MonoSingleton<StoryPackChooser>.Instance.completed);

        MonoSingleton<FadePanel>.Instance.FadeIn(false);
        yield return null; // need to let the destroyimmediate play out
        yield return new WaitWhile(() => MonoSingleton<FadePanel>.Instance.IsFading);

        MonoSingleton<StoryPackChooser>.Instance.gameObject.SetActive(false);
    }

    public override void Init()
    {
        // The chooser starts hidden; Show activates it.
        MonoSingleton<StoryPackChooser>.Instance.gameObject.SetActive(false);
    }

    public void Create()
    {
        var defs = MonoSingleton<InitializerData>.Instance.product.storyPacks.storypackDefinitions;
        // Falls back to the first definition when every valid pack is completed or no pack is
        // valid.
        StorypackDefinition definitionToSelect = defs[0]; // first one
        foreach(var d in defs)
        {
            if (IsValid(d) && !MonoSingleton<Settings>.Instance.specialTags.Contains(d.completionTag))
            {
                definitionToSelect = d;
                break;
            }
        }

        // The first selection must not be slow, because the slow path reads selectedPack.uOffset
        // before any pack has been selected.
        SelectPack(definitionToSelect, false);
    }

    void CreatePacks()
    {
        // destroy existing packs
        while (packs.transform.childCount > 0)
        {
            // DestroyImmediate removes the child at once, so childCount drops on each pass. A
            // deferred Destroy would leave the count unchanged and the loop would never end.
            DestroyImmediate(packs.transform.GetChild(0).gameObject);
        }

        // create new packs
        var defs = MonoSingleton<InitializerData>.Instance.product.storyPacks.storypackDefinitions;
        // Where is lazy, so Count() and the foreach each run IsValid again over all definitions.
        var mainItems = defs.Where(def => IsValid(def) && def.storypackType == StorypackType.Main);
        var extraItems = defs.Where(def => IsValid(def) && def.storypackType == StorypackType.Extra);

        // A header is added only for a group that has items. Main packs always come before Extras,
        // whatever order the definitions are in.
        if (mainItems.Count() > 0)
        {
            AddHeader("Main");
            foreach (var d in mainItems) AddStoryPack(d);            
        }

        if (extraItems.Count() > 0)
        {
            AddHeader("Extras");
            foreach (var d in extraItems) AddStoryPack(d);            
        }

        if (WanderlustPlatform.keyboardControl)
        {
            SetupKeyboardNavigation();
        }
        // Forces the layout now so the new items have their positions in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(packs.transform as RectTransform);
    }
        
    /// <summary>
    /// Hides a pack in three cases: it is debug-only outside the editor; it locks after completion
    /// and its tag is set; or it needs an unlock tag the player lacks. The unlock check runs only
    /// when requireTagToUnlock is non-empty.
    /// </summary>
    static bool IsValid(StorypackDefinition def)
    {
        if (def.debugOnly && !Application.isEditor)
        {
            return false;
        }
        if (def.lockAfterStoryCompletion && MonoSingleton<Settings>.Instance.specialTags.Contains(def.completionTag))
        {
            return false;
        }
        if (def.requireTagToUnlock != "" && !MonoSingleton<Settings>.Instance.specialTags.Contains(def.requireTagToUnlock))
        {
            return false;
        }
        return true;
    }

    void AddHeader(string title)
    {
        var header = Instantiate(MonoSingleton<Prefabs>.Instance.packHeaderPrefab);
        header.name = header.text = title;
        header.transform.SetParent(packs.transform, false);
    }

    void AddStoryPack(StorypackDefinition def)
    {
        var item = Instantiate(MonoSingleton<Prefabs>.Instance.packItemPrefab);

        string name = def.Name;
        // Packs whose completion tag is missing get an orange NEW! suffix, written as a
        // TextMeshPro rich-text color tag.
        if (!MonoSingleton<Settings>.Instance.specialTags.Contains(def.completionTag))
        {
            name += " — <color=orange>NEW!</color>";
        }
        item.name = item.Name = name;

        item.Icon = buttonIcon;
        item.SetButton(true);

        item.transform.SetParent(packs.transform, false);

        // The closure captures this pack's definition, so a click selects it with the slow
        // animation.
        item.Action = delegate {
            SelectPack(def, true);
        };
    }

    void SelectPack(StorypackDefinition def, bool slow)
    {
        // While a selection coroutine is running, further clicks are dropped. The flag is cleared
        // only at the end of SelectPack_.
        if (selecting) return;
        selecting = true;

        Debug.Log("select pack called, "+def.Name+", "+slow.ToString());
        StartCoroutine(SelectPack_(def, slow));
    }

    IEnumerator SelectPack_(StorypackDefinition def, bool slow) 
    {
        float previousTextureOffset = 0f;
        if (slow)
        {
            // Read before selectedPack is overwritten, so the map pans from the old pack's offset.
            previousTextureOffset = selectedPack.uOffset;

            // fade out ui
            startButton.GetComponentInChildren<CanvasGroup>().alpha = 0f;
            var tween = new FloatTween(1f, 0f, 1f);
            // Fades the whole panel from 1 to 0, stepping the tween once per frame with Loop.
            while(tween.tweening)
            {
                canvasGroup.alpha = tween.currentValue;
                yield return null;
                tween.Loop();
            }
            // Sets the exact end value, since the last tween frame may stop short of it.
            canvasGroup.alpha = 0f;
            yield return null;
        }

        infoTitle.text = def.Name;
        var completedTag = def.completionTag;
        var completed = MonoSingleton<Settings>.Instance.specialTags.Contains(completedTag);
        // For a completed pack this shows the Description followed by a bold "Completed.";
        // otherwise the Description is followed by Description_Incomplete.
        var info = def.Description + "\n\n" + (completed ? "<b>Completed.</b>" : def.Description_Incomplete);
        infoText.text = info;
        storyMap.sprite = def.packMap;

        selectedPack = def;

        // Rebuilds the pack list while the panel is faded out in the slow path.
        CreatePacks();

        if (slow)
        {
            var tween = new FloatTween(0f,1f, 1f, AnimationCurve.EaseInOut(0f,0f,1f,1f));
            while (tween.tweening)
            {
                // Pans the map texture between the old and new u offsets. For example, going from
                // 0.2 to 0.6 with a curve value of 0.5 gives 0.4.
                bkgMap.material.mainTextureOffset = new Vector2(Mathf.Lerp(previousTextureOffset, def.uOffset, tween.currentValue), 0f);
                yield return null;
                tween.Loop();
            }
            bkgMap.material.mainTextureOffset = new Vector2(def.uOffset, 0f);
            yield return null;

            RTAnimator.Animate(startButton.GetComponentInChildren<CanvasGroup>().gameObject, "show");
            // Reuses the same tween to fade the panel back in from 0 to 1.
            tween.Tween(0f, 1f, 1f);
            while(tween.tweening)
            {
                canvasGroup.alpha = tween.currentValue;
                yield return null;
                tween.Loop();
            }
            canvasGroup.alpha = 1f;
            yield return null;
        } else {
            bkgMap.material.mainTextureOffset = new Vector2(def.uOffset, 0f);
        }

        selecting = false;
    }



    /// <summary>
    /// Writes the selected pack's story and id into InitializerData, then sets completed, which
    /// releases Show's WaitUntil. A pack must already be selected.
    /// </summary>
    public void StartPack()
    {
        Debug.Log("Start story pack " + selectedPack.Name);
        MonoSingleton<InitializerData>.Instance.chosenStoryId = MonoSingleton<InitializerData>.Instance.initialStoryId = selectedPack.initialStoryId;
        MonoSingleton<InitializerData>.Instance.packId = selectedPack.id;

        completed = true;
    }

    void SetupKeyboardNavigation()
    {
        // Only interactable buttons not named "DESTROYED" are linked.
        var buttons = packs.GetComponentsInChildren<Button>().Where( s => s.interactable && s.name != "DESTROYED" ).ToArray();
        for (var i = 0; i < buttons.Length; i++)
        {
            // Links the pack buttons in a vertical chain, with Right leading to the start button.
            // For three buttons: 0 goes down to 1; 1 goes up to 0 and down to 2; 2 goes up to 1.
            // The first has no Up and the last has no Down.
            buttons[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = i < buttons.Length - 1 ? buttons[i + 1] : null, selectOnLeft = null, selectOnRight = startButton, selectOnUp = i > 0 ? buttons[i - 1] : null };
        }
        // Left from the start button returns to the last pack button, so at least one interactable
        // button must exist.
        startButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = null, selectOnLeft = buttons[buttons.Length - 1], selectOnRight = null, selectOnUp = null };

        KeyboardNavigationManager.SetSelectedGameElement(startButton.gameObject);
    }

}
