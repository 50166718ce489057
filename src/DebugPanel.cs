/*
 * Base for the filterable debug panels. On enable it empties the list under "Scroll
 * View/Viewport/List" and calls InitElements so a subclass can add rows. Every frame it refreshes
 * each row's text from its getter and shows only the rows whose name contains the filter. Rows are
 * made from the debug singleton's text prefab, and AddAction can attach buttons made from its
 * button prefab. The filter starts from the singleton's shared input field and then follows this
 * panel's own input field while the panel is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
	private List<VariableViewer> viewers = new List<VariableViewer>();
	private Dictionary<string, Text> prefabsForVariables = new Dictionary<string, Text>();
	private Transform viewersParent;
	protected string filter = "";

	void OnEnable()
	{
		GetComponentInChildren<InputField>().onValueChanged.AddListener(SetFilter);

		viewersParent = transform.Find("Scroll View/Viewport/List");
	
		// Destroy is deferred to the end of the frame, so destroying children while iterating over
		// them doesn't disturb the loop. The two lists are cleared so that rows from an earlier
		// enable are not refreshed.
		foreach(Transform T in viewersParent)
		{
			Destroy(T.gameObject);
		}

		viewers.Clear();
		prefabsForVariables.Clear();

		InitElements();

		// filter initialized on enable, this will make sure that the panel is also filtered from the start
		SetFilter(MonoSingleton<WanderlustDebugParadise>.Instance.inputField.text);
	}

	void OnDisable()
	{
		GetComponentInChildren<InputField>(true).onValueChanged.RemoveListener(SetFilter);
	}

	protected virtual void InitElements()
	{

	}

	protected virtual void UpdateElements()
	{
	
	}

	void Update()
	{
		UpdateElements();

		foreach(var v in viewers)
		{
			if( null != v.getter )
			{
				v.element.text = "<color=red>" + v.name + "</color> = " + v.getter();
			} 
			else
			{
				v.element.text = "<color=red>" + v.name + "</color>";
			}
		}

		// filter
		foreach(Transform child in viewersParent)
		{
			if( child.name.StartsWith("_") )
				continue;

			child.gameObject.SetActive(child.name.ToLower().Contains(filter));
		}
	}

    protected Transform AddViewer(string name, Func<string> getter = null, bool sort = true)
    {
		Text element = Instantiate(MonoSingleton<WanderlustDebugParadise>.Instance.Prefab_VarElement);
		element.transform.SetParent(viewersParent, false);
		element.name = name;

		var viewer = new VariableViewer()
		{
			element = element,
			name = name,
			getter = getter
		};
		viewers.Add(viewer);

		if( sort )
		{
			SortViewers(element.transform);
		}

		return element.transform;
    }

	/// <summary>
	/// Moves the new row in front of the first sibling whose name compares greater. For example,
	/// siblings "a" and "c" plus a new "b" put it at index 1. The new row is the last child and
	/// compares equal to itself, so when no name is greater it stays at the end.
	/// </summary>
	private void SortViewers(Transform element)
	{
		for(var i=0;i<viewersParent.childCount; i++)
		{
			string name = viewersParent.GetChild(i).name;
			if( element.name.CompareTo(name) < 0 )
			{
				element.transform.SetSiblingIndex(i);
				return;
			}
		}
	}

	protected void AddAction(Transform parent, string name, Action action)
	{
		Button button = Instantiate(MonoSingleton<WanderlustDebugParadise>.Instance.Prefab_ButtonElement);
		button.transform.SetParent(parent, false);
		button.name = name;
		button.GetComponentInChildren<Text>().text = name;
		button.onClick.AddListener(delegate() { action(); });	

		// Shrinks the row by the button's width so that label and button fit side by side. The
		// parent is expected to be a RectTransform.
		var element = parent as RectTransform;
		element.SetWidth( element.GetWidth() - (button.transform as RectTransform).GetWidth());
	}

	public void SetFilter(string s)
	{
		filter = s.ToLower();
	}
}
