// Travel texts register their events as traveltext so they can be removed together.
public enum MovementEventKind {
    standard,
    traveltext
}
