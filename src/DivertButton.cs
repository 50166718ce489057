/*
 * On click, applies "name=value" pairs separated by semicolons to the ink story's variables as
 * trimmed strings, skipping any part without exactly one '='. It then diverts to
 * PathToKnotOrStitch if that is not blank and hides the enclosing BasicPanel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DivertButton : Button
{
	public string PathToKnotOrStitch;

	public string VariableAssignments;
	
	protected override void Start ()
	{
		onClick.AddListener (() => {
            if(VariableAssignments.Trim()!="")
            {
                var assignments = VariableAssignments.Trim().Split(';');
                foreach(var assignment in assignments)
                {
                    var nameAndValue = assignment.Trim().Split('=');
                    if(nameAndValue.Length==2)
                    {
                        MonoSingleton<Main>.Instance.gameState.story.variablesState[nameAndValue[0].Trim()] = nameAndValue[1].Trim();
                    }
                }
            }

            if(PathToKnotOrStitch.Trim()!="")
            {
                MonoSingleton<Main>.Instance.gameState.story.ChoosePathString(PathToKnotOrStitch);
            }

            transform.GetComponentInParent<BasicPanel>().Hide();
        });
	}
}
