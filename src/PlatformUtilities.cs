/// <summary>
/// Requesting a rating does nothing here, because RequestRating has an empty body.
/// </summary>
public static class PlatformUtilities {
    public static void RequestRating() {
        
    }
}
