/// <summary>
/// The story state an event changes: time, money, stress or energy.
/// </summary>
public enum StateEventType {
    ChangeTime,
    ChangeMoney,
    ChangeStress,
    ChangeEnergy
}
