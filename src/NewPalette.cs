/*
 * A palette asset maps colour names to colours. Each PaletteCalc entry derives a target colour
 * from val1, either inverted or blended toward val2 by delta.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Palette", menuName = "Wanderlust/Palette", order = 3)]
[System.Serializable]
public class NewPalette : ScriptableObject {

    public StringColorDictionary colors = new StringColorDictionary();
}

[System.Serializable]
public class StringColorDictionary : SerializableDictionary<string, Color> { }

public class StringNewPaletteDictionary : Dictionary<string, NewPalette> { }

[System.Serializable]
public class NewPaletteList : Malee.ReorderableArray<NewPalette> { }

[System.Serializable]
public class PaletteCalc {

    public string targetValue;
    public string val1;
    public string val2;
    public float delta;
}
