/*
 * Game state entered when a story ends, which can fill an end panel with the last story's title,
 * state text, credits, title image and colour. Callers set lastStory, storyStateText and
 * showEndPanel before Enter. If no panel is wanted, or a special story is playing, Enter goes
 * straight to Complete. Complete runs once per entry and uses a coroutine to stop music and
 * ambience, wait for the fade and the music, hide the panel and hand back to MainState. Exit
 * resets the flags for the next ending.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EndState : MainState
{
    public EndView endView;

    [HideInInspector]
    public bool singleStoryEnded;

    [HideInInspector]
    public bool showEndPanel;

    [HideInInspector]
    public StoryDefinition lastStory;

    [HideInInspector]
    public string storyStateText;

    public TextMeshProUGUI storyTitle;
    public TextMeshProUGUI storyState;
    public TextMeshProUGUI storyCredits;
    public TextMeshProUGUI imageAttribution;
    public Image image;
    public Image background;
    public ScrollRect scroll;

    private bool completed = false;

    void Awake()
    {
        endView.Init();
    }

    public override void Enter()
    {
        base.Enter();
        // Reset on each entry so that Complete can run once per visit; the flag guards against
        // repeat calls within one visit.
        completed = false;

        Main.Instance.AudioPlayer.PlayFModEvent("event:/ambience/stop");
        if (Main.Instance.playingSpecialStory != SpecialStory.NotPlaying ||
            !showEndPanel)
        {
            Complete();
            return;
        }

        // The scroll view is optional; when present it is stopped and moved back to the top so an
        // earlier ending's position is not kept.
        if (scroll)
        {
            scroll.StopMovement();
            scroll.content.anchoredPosition = Vector3.zero;
        }

        var desc = lastStory;
        storyTitle.text = desc.Name;
        storyState.text = storyStateText;
        storyCredits.text = desc.shortCredits;
        var storyImage =
            WanderlustAssets.LoadAsset<ImageWrapper>(ResourceGroup.ArtTitles, desc.titlePage__Image + ".asset");

        background.color = desc.titlePage__color;

        // A missing title image leaves the previous sprite and attribution in place.
        if (storyImage != null)
        {
            image.sprite = storyImage.Sprite;
            imageAttribution.text = GameState.GetAttributionString(storyImage.Attribution);
        }

        Main.Instance.AudioPlayer.PlayFModEvent("event:/UI/story-end");

        endView.Show();
        FadePanel.Instance.FadeOut(true);

        // The story's id doubles as its achievement id.
        Achievements.UnlockAchievement(desc.id);
        PlatformUtilities.RequestRating();
    }

    public override void Complete()
    {
        if (completed)
            return;
        completed = true;

        Debug.Log("EndState.Complete");

        StartCoroutine(Complete_());
    }

    IEnumerator Complete_()
    {
        Main.Instance.AudioPlayer.PlayFModEvent("event:/music/stop");
        Main.Instance.AudioPlayer.PlayFModEvent("event:/ambience/stop");

        FadePanel.Instance.FadeIn(false);
        while (FadePanel.Instance.IsFading)
        {
            yield return null;
        }
        yield return Main.Instance.AudioPlayer.WaitUntilMusicEnds("event:/music", 1f, 3f, 0f);

        // The panel is hidden only if Enter showed it.
        if (showEndPanel)
            endView.Hide();
        base.Complete();
    }

    public override void Exit()
    {
        base.Exit();

        singleStoryEnded = false;
        showEndPanel = false;
    }
}
