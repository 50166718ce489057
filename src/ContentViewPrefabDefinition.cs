/*
 * A named line style of a StoryLayout ("header", "small", or a STYLE name) and its prefab.
 */
using System;

[Serializable]
public class ContentViewPrefabDefinition
{
	public string id;
	public ContentView prefab;
}
