using UnityEngine;
using Malee;
 
[System.Serializable]
public class StorypackDefinition
{
	public string 	id;				// name of config file
	public string	initialStoryId; // if specified it will set this story up as active when storypack is selected
	public string	completionTag;	// when story containing this tag is finished we consider storypack completed (this tag should not be visible inside story)
	public string	requireTagToUnlock;	// if tag in this list is not set then we don not unlock the pack
	public bool		completeWithInitialStory = true;
	public bool		lockAfterStoryCompletion;
	public bool		debugOnly			= true;
	public string	Name;
	public StorypackType storypackType = StorypackType.Extra;

	public Sprite		packMap;
	public float		uOffset;
	[Multiline]
	public string	Description;		// only for StoryPack Type == master
	[Multiline]
	public string	Description_Incomplete;		// only for StoryPack Type == master
}
[System.Serializable]
public class StorypackDefinitionList : ReorderableArray<StorypackDefinition> {}

[CreateAssetMenu(fileName = "WanderlustStorypackskDefinition", menuName = "Wanderlust/Story packs definition", order = 20)]
[System.Serializable]
public class WanderlustStorypacksDefinition : ScriptableObject
{
	[Reorderable]
	public StorypackDefinitionList storypackDefinitions;
}
