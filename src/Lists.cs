/*
 * Gives each element type, including LatLon and LatLonParser, its own concrete serializable
 * ReorderableArray subclass, so fields can use a non-generic type.
 */
using Malee;
using UnityEngine;

[System.Serializable] public class IntList : ReorderableArray<int> { }

// types
[System.Serializable] public class FloatList : ReorderableArray<float> { }
[System.Serializable] public class StringList : ReorderableArray<string> { }
[System.Serializable] public class BoolList : ReorderableArray<bool> { }
[System.Serializable] public class ColorList : ReorderableArray<Color> { }
[System.Serializable] public class LatLonList : ReorderableArray<LatLon> { }
[System.Serializable] public class LatLonParserList : ReorderableArray<LatLonParser> { }
