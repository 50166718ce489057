/*
 * Asset that lists the stories as a reorderable list of StoryDefinition entries, each with ids,
 * scene, display texts and title-page styling. It also names the credits story and the ad story.
 */
using UnityEngine;
using Malee;

[System.Serializable]
public class StoryDefinition
{
	public string 	id;				// name of config file
	public string	sceneName;
	public string	storyPath;		// storyPath in FMOD
	public string 	Protagonist;

	public string	Name;

	[Multiline]
	public string	storyChooser__Name;
	[Multiline]
	public string	titlePage__Name;

	public string	storyChooser__Location;
	public string	titlePage__Image;
    public string	mainTitlePage__Image;
	[Multiline]
	public string	shortCredits;
	public Color	titlePage__color	= Color.white;
	/// <summary>
	/// A new entry gets a title-page image alpha of 205.
	/// </summary>
	public int		titlePage__imageAlpha	= 205;
}
/// <summary>
/// Concrete list type used by the reorderable storyDefinitions field.
/// </summary>
[System.Serializable]
public class StoryDefinitionList : ReorderableArray<StoryDefinition> {}


[CreateAssetMenu(fileName = "WanderlustStoriesDefinition", menuName = "Wanderlust/Stories definition", order = 20)]
[System.Serializable]
public class WanderlustStoriesDefinition : ScriptableObject
{
	//
	// main data
	//
	[Reorderable]
	public StoryDefinitionList storyDefinitions;
	public string			mainTitleImage;
	/// <summary>
	/// By default the credits story is "credits" and no ad story is set.
	/// </summary>
	public string			creditsStory		= "credits";
	public string			adStory				= "";
}
