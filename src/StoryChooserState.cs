/*
 * Runs the story-selection state. On Enter it shows the fade panel, unloads every loaded scene
 * whose name starts with "story" and waits for all unloads. In auto mode it then picks a story id
 * and chooses it: the credits or ad story while one of those is playing, otherwise the stored
 * chosen id. Choosing loads the story's scene additively if it is not already loaded, then
 * completes the state. autoMode is set in Start and cleared after each choice, so only the first
 * Enter auto-chooses unless autoMode is set again from outside.
 */
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryChooserState : MainState {
    public bool autoMode = false;

    void Start() {
        autoMode = true;
    }

    public override void Enter() {
        base.Enter();
        FadePanel.Instance.Show(false);
        StartCoroutine(Enter_());
    }
    
    IEnumerator Enter_() {
        var opers = new List<AsyncOperation>();

        // Scenes named with a leading "!" are skipped before the "story" prefix check.
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--) {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.name.StartsWith("!")) continue;
            if (scene.name.StartsWith("story")) { 
                Debug.Log("unloading scene " + scene.name);
                var oper = SceneManager.UnloadSceneAsync(scene.name);
                opers.Add(oper);
            }
        }

        var wait = new WaitForEndOfFrame();

        // Each unload is awaited in turn; operations that have already finished pass at once.
        foreach (var unload in opers) {
            while (!unload.isDone) yield return wait;
        }

        Debug.Log("story scenes unloaded");

        if (autoMode) {
            string chosenStoryStr;
            switch (Main.Instance.playingSpecialStory) {
                    case SpecialStory.Credits: chosenStoryStr = InitializerData.Instance.product.stories.creditsStory; break;
                    case SpecialStory.Ad: chosenStoryStr = InitializerData.Instance.product.stories.adStory; break;
                    default: chosenStoryStr = InitializerData.Instance.chosenStoryId; break;
            }
            ChooseStory(chosenStoryStr);
        }
    }

    public override void Complete() {
        base.Complete();
    }

    public override void Exit() {
        base.Exit();
    }

    public void ChooseStory(string id) {
        StartCoroutine(ChooseStory_(id));
    }

    public IEnumerator LoadStory(string id) {
        string lookup;
        // A playing credits or ad story replaces the requested id for the lookup. Only ordinary
        // play records the id as chosenStoryId. An id missing from the dictionary makes the
        // indexer throw KeyNotFoundException.
        switch (Main.Instance.playingSpecialStory) {
            case SpecialStory.Credits: lookup = InitializerData.Instance.product.stories.creditsStory; break;
            case SpecialStory.Ad: lookup = InitializerData.Instance.product.stories.adStory; break;
            default: lookup = id; break;
        }
        if (Main.Instance.playingSpecialStory == SpecialStory.NotPlaying)
            InitializerData.Instance.chosenStoryId = id;
        var sd = InitializerData.Instance.storyDefinitionsDict[lookup];

        string sceneName = sd.sceneName;
        var wof = new WaitForEndOfFrame();

        // A scene that is already loaded is not loaded again, and no frame is waited.
        if (!SceneManager.GetSceneByName(sceneName).IsValid()) {
            Debug.Log("Loading scene " + sceneName);

            AsyncOperation oper = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            while (!oper.isDone)
                yield return wof;

            // After the load finishes, one more end-of-frame wait runs before returning.
            yield return wof;
        }
    }

    IEnumerator ChooseStory_(string id) {

        yield return LoadStory(id);

        // allow system to settle
        if (!autoMode)
            yield return new WaitForSeconds(0.2f);

        autoMode = false;
        Complete();
    }
}
