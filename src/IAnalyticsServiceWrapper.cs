/// <summary>
/// Analytics seam: start it enabled or not, mark app activation, send events and achievement
/// unlocks.
/// </summary>
public interface IAnalyticsServiceWrapper {
    void Initialize(bool enable);
    void ActivateApp();
    void SendEvent(string eventName, float? valueToSum, string param1name, string param1value);
    void SendUnlockAchievementEvent(string achievementId);
}
