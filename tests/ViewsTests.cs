// The rules the story views carry: tweens step to their target and complete once, a curve eases
// the fraction (or holds the values against time), the typing thread holds a line until the
// line before it has ended, an animated line types only after the pause that follows the line
// before it, a pooled line shown again is not despawned by its old fade-out, an animation that waits
// for the line end plays once, a choice is laid out in the group its @tag names and goes on from
// there, a margin sits beside the middle of its choice (a vector rounds and clamps in place), and a
// saved game comes back with the lines read before.
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class ViewsTests
{
	[Fact]
	public void TweenStepsToTargetAndCompletesOnce()
	{
		var tween = new FloatTween(0f, 10f, 1f);
		var values = new List<float>();
		int completed = 0;
		tween.OnChange += v => values.Add(v);
		tween.OnComplete += () => completed++;

		for (int i = 0; i < 5; i++)
			tween.Loop(.25f);

		Assert.Equal(new[] { 2.5f, 5f, 7.5f, 10f }, values);
		Assert.Equal(1, completed);
		Assert.False(tween.tweening);
	}

	[Fact]
	public void CurveEasesTheFractionBetweenTheValues()
	{
		// A fade-out: 0 to 1 along a curve that carries the alpha from .8 down to 0.
		var tween = new FloatTween();
		tween.Tween(0f, 1f, 1f, AnimationCurve.EaseInOut(0f, .8f, 1f, 0f));

		Assert.Equal(.4f, tween.Loop(.5f), 3);
		Assert.Equal(0f, tween.Loop(.5f), 3);
	}

	[Fact]
	public void CurveOfValuesHoldsThenMoves()
	{
		// GameState's delayed background move: hold at 5 for one second, then move to 9.
		var tween = new FloatTween();
		tween.Tween(9f, 2f, new AnimationCurve(new Keyframe(0f, 5f), new Keyframe(1f, 5f), new Keyframe(2f, 9f)));

		Assert.Equal(5f, tween.Loop(1f), 3);
		Assert.Equal(9f, tween.Loop(1f), 3);
		Assert.False(tween.tweening);
	}

	[Fact]
	public void MarginSitsBesideTheMiddleOfItsChoiceAndVectorsRoundAndClampInPlace()
	{
		UnityHost.Reset();
		var choice = new GameObject("Choice", typeof(RectTransform));
		((RectTransform)choice.transform).sizeDelta = new Vector2(200f, 40f);
		var margin = new GameObject("Margin", typeof(RectTransform)).AddComponent<UIAttacher>();
		margin.anchor = TextAnchor.MiddleRight;
		margin.attach = (RectTransform)choice.transform;
		Assert.Equal(new Vector2(100f, 0f), ((RectTransform)margin.transform).anchoredPosition);

		var v = new Vector3(1.4f, 2.6f, -7f);
		v.Round();
		v.Clamp(Vector3.zero, new Vector3(2f, 2f, 2f));
		Assert.Equal(new Vector3(1f, 2f, 0f), v);
	}

	[Fact]
	public void ThreadHoldsALineUntilTheLineBeforeItEnds()
	{
		UnityHost.Reset();
		var viewport = new GameObject("Viewport", typeof(RectTransform));
		((RectTransform)viewport.transform).sizeDelta = new Vector2(400f, 1000f);
		var column = new GameObject("Content", typeof(RectTransform));
		column.transform.SetParent(viewport.transform, false);
		var manager = column.AddComponent<ContentManager>();
		new GameObject("Content bottom", typeof(RectTransform)).transform.SetParent(column.transform, false);

		manager.StartThread();
		var first = Line(column.transform, "The train leaves at dawn.");
		Assert.True(manager.EndsWithHeaderOrFirstLine());
		Line(column.transform, "We wait on the platform.");
		Assert.False(manager.EndsWithHeaderOrFirstLine());

		var thread = manager.ContinueThread(false);
		Assert.True(thread.MoveNext());
		Assert.True(thread.MoveNext());
		Assert.True(first.isTyping);

		manager.OnLineEnded();
		Assert.False(thread.MoveNext());
	}

	[Fact]
	public void AnimatedLineTypesOnlyAfterThePauseThatFollowsTheLineBefore()
	{
		Rig.Build();
		var column = new GameObject("Content", typeof(RectTransform)).transform;
		var first = AnimatedLine(column);
		first.blocked = true;
		var second = AnimatedLine(column);
		second.LayoutText("We wait on the platform.");
		UnityHost.Run(.5f);
		// The second line has begun; the first only now types, and the second holds while it does
		// and for the pause after it: a second at the default paragraph speed for 100 characters.
		first.blocked = false;
		first.LayoutText("The train leaves at dawn, so we sit on our bags and watch the porters load the mail and parcel carriage.");
		while (first.isTyping)
			UnityHost.Step();

		UnityHost.Run(1.2f);
		Assert.True(second.isTyping);
		UnityHost.Run(1f);
		Assert.False(second.isTyping);
	}

	[Fact]
	public void PooledLineFadedOutAndShownAgainStays()
	{
		Rig.Build();
		var prefab = new GameObject("Line", typeof(RectTransform));
		prefab.SetActive(false);
		new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).transform.SetParent(prefab.transform, false);
		prefab.AddComponent<ContentView>().effect = ContentEffect.fade;
		var pool = Rig.Add<ObjectPool>(p => { p.prefab = prefab.transform; p.poolSize = 1; });
		var column = new GameObject("Content", typeof(RectTransform)).transform;
		var line = pool.Spawn<ContentView>(column);
		line.LayoutText("The train leaves at dawn.");
		UnityHost.Run(1f);
		line.FadeOutAndDie();
		UnityHost.Run(1.5f);

		Assert.Same(line, pool.Spawn<ContentView>(column));
		line.LayoutText("We wait on the platform.");
		UnityHost.Run(1f);
		Assert.True(line.gameObject.activeSelf);
	}

	[Fact]
	public void AnimationWaitingForTheLineEndPlaysOnce()
	{
		Rig.Build();
		var anim = Rig.Add<RTAnimator>(a => a.waitForStoryLineEnd = true);
		int played = 0;
		anim.onComplete = () => played++;
		anim.Animate();
		var lines = Main.Instance.gameState.storyLayout.contentManager;
		lines.OnLineEnded();
		UnityHost.Run(1f);
		lines.OnLineEnded();
		UnityHost.Run(1f);
		Assert.Equal(1, played);
	}

	[Fact]
	public void ChoiceTaggedForAMapLabelIsLaidOutThereAndGoesOn()
	{
		Start(true, "New game", "Continue", "Ask the guesthouse owner for advice");

		var groups = Main.Instance.gameState.choiceContainerViews;
		Assert.Equal(new[] { "Ask about Ayutthaya" }, groups["@ayutthaya"].groupView.choiceViews.Select(v => v.content));
		Assert.Equal(new[] { "Thank her" }, groups["@story"].groupView.choiceViews.Select(v => v.content));

		Assert.True(Host.Click("Ask about Ayutthaya"));
		Host.Settle();
		Assert.Contains("\"It was the capital for four hundred years,\" she says.", Host.Screen());
	}

	[Fact]
	public void ContinuingTheSavedGameShowsTheLinesReadBefore()
	{
		Start(true, "New game", "Continue", "Ask the guesthouse owner for advice");
		Start(false, "Continue");

		Assert.Contains("The city is already awake when you step out of the guesthouse.", Host.Texts());
		Assert.Single(Host.Texts(), "The owner spreads a map on the counter and traces the road north with her finger.");
		Assert.Equal(new[] { "Thank her" }, Main.Instance.gameState.choiceContainerViews["@story"].groupView.choiceViews.Select(v => v.content));
	}

	// Starts the program on the scene run/ builds, with no save yet or with the last one, and clicks
	// through.
	static void Start(bool noSave, params string[] clicks)
	{
		if (noSave)
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("views").FullName);
		UnityHost.Reset();
		Scene.Build();
		if (noSave)
			for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }
		Host.Settle();
		foreach (var click in clicks) {
			Assert.True(Host.Click(click), click + "\n" + Host.Screen());
			Host.Settle();
		}
	}

	static ContentView AnimatedLine(Transform column)
	{
		var go = new GameObject("Line", typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(column, false);
		new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).transform.SetParent(go.transform, false);
		var line = go.AddComponent<ContentView>();
		line.effect = ContentEffect.animating_new;
		line.waitForPreviousLine = true;
		go.SetActive(true);
		return line;
	}

	// Adds a line as GameState does: above the bottom buffer, laid out and typing.
	static ContentView Line(Transform column, string text)
	{
		var line = new GameObject(text, typeof(RectTransform)).AddComponent<ContentView>();
		line.transform.SetParent(column, false);
		line.transform.SetSiblingIndex(column.childCount - 2);
		line.LayoutText(text);
		return line;
	}
}
