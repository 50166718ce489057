/*
 * Serializable pair of an object path and colour property name, both empty by default.
 */
using UnityEngine;

[System.Serializable]
public class ColorPropertyPath
{
	public string	path = "";
	public string	colorName = "";
}
