// How an EasyAction key treats one property: ignore leaves it alone, interpolate blends towards it from the key before.
public enum EasyKeyMode {
    ignore,
    interpolate
}
