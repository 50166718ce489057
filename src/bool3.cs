// A flag that may not be known yet.
public enum bool3 {
    Unknown,
    True,
    False
}
