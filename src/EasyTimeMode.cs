// How an EasyAction key gives its time; only the editor turns it into absTime.
public enum EasyTimeMode {
}
