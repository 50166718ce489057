using System;
using UnityEngine.UI;

// A row of a debug panel: its name and, when a getter is given, the value it reads.
public class VariableViewer
{
	public Text element;
	public string name;
	public Func<string> getter;
}
