// What a PathMovement event waits for: coming closer than or going further than a distance from a point,
// moving past a fraction of the path, or a knot being visited.
public enum MovementEventType {
    CloserThan,
    FurtherThan,
    MovedPast,
    WaitForEvent
}
