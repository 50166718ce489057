// Keyboard and cursor (JOBS 17) on the fixed platform (Mac, no keyboard control): Return presses
// Submit, which takes the chevron of `>>> wait for click`; a button under the pointer shows the
// button cursor (ButtonEx → Main.SetCursor).
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Unity")]
public class Job17KeyboardTests
{
	[Fact]
	public void ReturnTakesTheChevronAndAButtonUnderThePointerChangesTheCursor()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "job17-" + Guid.NewGuid().ToString("N")));
		UnityHost.Reset();
		Scene.Build();
		Host.Settle(1);
		foreach (var label in new[] { "New game", "Continue", "Wander through the market", "Buy mango sticky rice" })
		{
			Assert.True(Host.Click(label));
			Host.Settle();
		}
		var chevron = Host.Buttons().First(b => Host.Label(b) == "Chevron");
		ExecuteEvents.Execute(chevron.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
		Assert.Same(Prefabs.Instance.cursorButtonOver, Cursor.current);

		Assert.DoesNotContain("She hands you a warm parcel", Host.Screen());
		Host.Press(KeyCode.Return);
		Host.Settle(1);
		Assert.Contains("She hands you a warm parcel of rice and mango.", Host.Screen());
	}
}
