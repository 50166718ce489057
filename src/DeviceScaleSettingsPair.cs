// A struct, so that DeviceScaler.currentSettings comes out null when no pair matches the platform.
[System.Serializable]
public struct DeviceScaleSettingsPair {
    public Platform platform;
    public DeviceScaleSettings settings;
}
