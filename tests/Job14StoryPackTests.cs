// Story packs, credits and more stories (JOBS 14): a local server stands in for the ad link service,
// whose answer shows the "more stories" button that plays the ad story, which rolls the credits; a
// player who has finished the first pack (its completion tag kept in persistent.json) then chooses
// the pack that the tag unlocks.
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class Job14StoryPackTests
{
	[Fact]
	public void MoreStoriesPlaysTheAdStoryThenTheCreditsAndNewGameOffersTheUnlockedPack()
	{
		var data = Directory.CreateTempSubdirectory("job14").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		Directory.CreateDirectory(Path.Combine(data, "Saves"));
		File.WriteAllText(Path.Combine(data, "Saves", "persistent.json"),
			"{\"keyName\": \"persistent\", \"values\": [{\"key\": \"specialTags\", \"value\": \"#sample-completed\"}]}");
		using var server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:18437/");
		server.Start();
		string asked = null;
		server.BeginGetContext(r => {
			var context = server.EndGetContext(r);
			asked = context.Request.Url.PathAndQuery;
			var body = Encoding.UTF8.GetBytes("show=show\nlink=https://stories.example/more?from=game\nhoriz=MORE STORIES\n");
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}, null);
		Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", "http://127.0.0.1:18437");
		try
		{
			UnityHost.Reset();
			Scene.Build();
			for (var e = PlayerSaveManager.DeleteAll(); e.MoveNext();) { }
			Host.Settle();
		}
		finally
		{
			Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", null);
		}
		Assert.StartsWith("/query.php?query=storelink&platform=Mac&source=travelstories", asked);
		Assert.Contains("New stories available", Host.Screen());
		Assert.Equal("https://stories.example/more?from=game", PribeNexServices.adButtonData.Link);

		Assert.True(Host.Click("MORE STORIES"));
		Host.Settle();
		Assert.Contains("More stories\nNew journeys are being written", Host.Screen());
		// END-GAME-FAST "credits" skips the end screen and goes on to the credits, whose END-GAME returns to the title.
		Assert.True(Host.Click("Roll the credits"));
		Host.Settle();
		Assert.Contains("Credits\nWriting, maps and routes: the sample story team.", Host.Screen());
		Assert.True(Host.Click("Chevron"));
		Host.Settle(1);
		Assert.True(Host.Click("Chevron"));
		Host.Settle();

		Assert.True(Host.Click("New game"));
		Host.Settle();
		var screen = Host.Screen();
		Assert.Contains("The North\nThe second story on its own, unlocked by finishing the first.\n\nNot finished yet.", screen);
		Assert.Contains("] A Journey North\n", screen);
		Assert.Contains("] The North — NEW!", screen);
		Assert.True(Host.Click("Start"));
		Host.Settle();
		Assert.Contains("The Hills\nof the North", Host.Screen());
	}
}
