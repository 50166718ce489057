// Route line style; ink names it in `style:`.
public enum ELineStyle {
    solid,
    dotted
}
