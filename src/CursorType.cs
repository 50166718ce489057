/// <summary>
/// Cursor looks: the standard one, over a button and pressed on it.
/// </summary>
public enum CursorType {
    standard,
    button_over,
    button_pressed
}
