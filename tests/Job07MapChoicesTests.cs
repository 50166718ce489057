// Map choices (JOBS 7): a choice tagged with a label's id sits on that label on the map, a zoom-out choice
// in the strip of map choices; clicking either chooses it and the story goes on.
using UnityEngine.UI;
using Xunit;

[Collection("Unity")]
public class Job07MapChoicesTests
{
	[Fact]
	public void LabelAndZoomChoicesSitOnTheMapAndChoose()
	{
		Job06TravelTests.StartSample();
		var game = Main.Instance.gameState;
		Assert.True(Host.Click("Ask the guesthouse owner"));
		Host.Settle();
		// The camera closes in from the story's "centermap 40" to frame the map choices, which stay on screen.
		UnityEngine.UnityHost.Run(2);
		Assert.InRange(game.worldCamera.GetComponent<GlobeCamera>().cur.dist, WorldCameraOperator.MIN_DISTANCE, 20f);

		var label = game.choiceContainerViews["@ayutthaya"];
		Assert.Equal(game.DescriptionWidgets["@ayutthaya"].transform, label.GetComponent<UIAttacher>().attach);
		Assert.Equal(new[] { "Ask about Ayutthaya" }, Choices(label));
		Assert.Equal(new[] { "See the whole country" }, Choices(game.choiceContainerViews["@choices"]));

		Assert.True(Host.Click("Ask about Ayutthaya"));
		Host.Settle();
		Assert.Contains("\"It was the capital for four hundred years,\" she says.", Host.Screen());

		Assert.True(Host.Click("See the whole country"));
		Host.Settle();
		Assert.Contains("From high above, the whole country spreads out beneath the clouds.", Host.Screen());
		Assert.Equal(new[] { "See the whole country", "Back to the city" }, Choices(game.choiceContainerViews["@choices"]));
	}

	static IEnumerable<string> Choices(ChoiceGroupContainerView container) =>
		container.GetComponentsInChildren<ChoiceView>().Select(c => Host.Label(c.GetComponent<Button>()));
}
