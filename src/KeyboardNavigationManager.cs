/*
 * Keeps keyboard focus on a choice button and builds explicit Unity UI navigation from it. Callers
 * report choices as added, removed, selected, refreshed or made. Each report updates activeChoice,
 * selects its object through the EventSystem and rebuilds that button's Navigation. Up and Down
 * follow sibling order inside a group. Past the ends, and for Left and Right, other choice groups
 * are searched by viewport-space rectangles, or by latitude and longitude when the globe camera is
 * interactive. While the packing panel is visible, Right leads into the panel's buttons, which get
 * their own explicit navigation.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WPM;

public class KeyboardNavigationManager : MonoSingleton<KeyboardNavigationManager>
{
	private bool LOG = true;

	/// <summary>
	/// Choice that holds focus. It is null after a choice is made or when no replacement could be
	/// found.
	/// </summary>
	private ChoiceView activeChoice;
	/// <summary>
	/// Last object passed to SetSelectedGameElement. OnChoiceRefreshed falls back to it when the
	/// old active choice is gone.
	/// </summary>
	private GameObject lastSelectedGameElement;

	/// <summary>
	/// Restores focus after the choices change. It tries the previous active choice if it is still
	/// interactable, then the last selected element, then any interactable button on screen.
	/// </summary>
	public void OnChoiceRefreshed()
	{
		var oldActiveChoice = activeChoice;
		// Clearing first makes OnChoiceAdded take its no-active-choice branch, so the old choice
		// is activated again and its navigation rebuilt.
		activeChoice = null;
		if (oldActiveChoice != null && oldActiveChoice.button.IsInteractable())
		{
			OnChoiceAdded(oldActiveChoice);
		}
		else if (lastSelectedGameElement != null && lastSelectedGameElement.GetComponent<Selectable>().IsInteractable())
		{
			SetSelectedGameElement(lastSelectedGameElement);
		}
		else
		{
			SelectAnything();
		}
	}

	public static void SelectAnything()
	{
		// If no button is interactable, focus and activeChoice are left unchanged.
		var button = FindInteractableButtonOnScreen();
		if (button)
		{
			var choiceView = button.GetComponent<ChoiceView>();
			if (choiceView)
			{
				// Setting activeChoice before OnChoiceAdded means the call keeps this choice
				// unless it is disabled, hidden, already made or not interactable.
				Instance.activeChoice = choiceView;
				Instance.OnChoiceAdded(choiceView);
			}
			else
			{
				// A plain button is only selected; no navigation is built for it.
				SetSelectedGameElement(button.gameObject);
			}
		}
	}

	public static void SetSelectedGameElement(GameObject element)
	{
		EventSystem.current.SetSelectedGameObject(element);
		Instance.lastSelectedGameElement = element;
	}

	public void OnChoiceAdded(ChoiceView view)
	{
		if (LOG)
		{
			Debug.Log("[select] recognizing choice " + view.name);
		}

		if (activeChoice == null ||
			!activeChoice.enabled ||
			!activeChoice.choiceShouldBeVisible ||
			activeChoice.madeChoice ||
			!activeChoice.interactable ||
			((activeChoice.choiceGroupView.choiceGroupId != "@story") &&
			 (view.choiceGroupView.choiceGroupId == "@story")))
		{
			if (LOG)
			{
				Debug.Log("[select] activating choice " + view.name);
			}
			activeChoice = view;
		}

		// Runs even when view was not activated, so the current active choice is reselected.
		SetSelectedGameElement(activeChoice.gameObject);
		RefreshNavigationForChoice(activeChoice);
	}

	/// <summary>
	/// Scans siblings one step at a time, starting next to index: toward lower indices for Up and
	/// higher for any other direction. Example: index 2 with Up checks 1, then 0, then returns
	/// null. The choice at index itself is never returned.
	/// </summary>
	ChoiceView FindInteractableChoice(Transform parent, int index, MoveDirection direction)
	{
		var count = parent.childCount;
		var add = direction == MoveDirection.Up ? -1 : 1;
		var newIndex = index + add;
		while (newIndex >= 0 && newIndex < count)
		{
			var choice = parent.GetChild(newIndex).GetComponent<ChoiceView>();
			if (choice.interactable)
			{
				return choice;
			}
			newIndex += add;
		}

		return null;
	}

	static Button FindInteractableButtonOnScreen()
	{
		// Returns the first interactable button in the order FindObjectsOfType yields them. Screen
		// position plays no part.
		foreach (var button in FindObjectsOfType<Button>())
		{
			if (button.IsInteractable())
			{
				return button;
			}
		}
		return null;
	}

	/// <summary>
	/// If the removed choice had focus, looks for a replacement in this order: nearest interactable
	/// sibling above, then below, then the closest choice in another group above, below, left and
	/// right. If view was not active, the current active choice is just reselected.
	/// </summary>
	public void OnChoiceRemoved(ChoiceView view)
	{
		if (activeChoice == view)
		{
			if (LOG)
			{
				Debug.Log("[select] choice removed " + view.name);
			}

			// store the original rect values
			Vector3[] viewportCorners = new Vector3[4];
			// This rect is the reference point for the cross-group searches below.
			Camera camera = view.transform.GetComponentInParent<Canvas>().worldCamera;
			Rect originalChoiceRect = view.rectTransform.GetRectInViewportSpace(camera, viewportCorners);

			var viewParent = view.transform.parent;
			// The group container is the choice's grandparent. FindChoice skips it, so those
			// fallbacks only land in other groups.
			var oldGroup = viewParent.parent.GetComponent<ChoiceGroupContainerView>();
			ChoiceView newActiveChoice = null;
			// Cleared so that, if every search fails, nothing is selected below.
			activeChoice = null;
			// The searches start beside the removed choice's own index, so the removed choice
			// itself is skipped.
			var siblingIndex = view.transform.GetSiblingIndex();
			if ((newActiveChoice = FindInteractableChoice(viewParent, siblingIndex, MoveDirection.Up)) != null)
			{
				activeChoice = newActiveChoice;
			}
			else if ((newActiveChoice = FindInteractableChoice(viewParent, siblingIndex, MoveDirection.Down)) != null)
			{
				activeChoice = newActiveChoice;
			}
			else if ((newActiveChoice = FindChoice(oldGroup, originalChoiceRect, MoveDirection.Up)) != null)
			{
				activeChoice = newActiveChoice;
			}
			else if ((newActiveChoice = FindChoice(oldGroup, originalChoiceRect, MoveDirection.Down)) != null)
			{
				activeChoice = newActiveChoice;
			}
			else if ((newActiveChoice = FindChoice(oldGroup, originalChoiceRect, MoveDirection.Left)) != null)
			{
				activeChoice = newActiveChoice;
			}
			else if ((newActiveChoice = FindChoice(oldGroup, originalChoiceRect, MoveDirection.Right)) != null)
			{
				activeChoice = newActiveChoice;
			}
		}

		if (activeChoice != null)
		{
			if (LOG)
			{
				Debug.Log("[select] new active choice: " + activeChoice.name);
			}

			SetSelectedGameElement(activeChoice.gameObject);
			RefreshNavigationForChoice(activeChoice);
		}
	}

	/// <summary>
	/// Records the choice and rebuilds its navigation but does not change the EventSystem
	/// selection.
	/// </summary>
	public void OnChoiceSelected(ChoiceView view)
	{
		activeChoice = view;
		RefreshNavigationForChoice(activeChoice);
	}

	/// <summary>
	/// With no active choice, the next OnChoiceAdded activates whatever choice it is given.
	/// </summary>
	public void OnChoiceMade()
	{
		activeChoice = null;
	}

	/// <summary>
	/// When the globe camera's current state is interactive, the lat/lon search is used instead.
	/// Otherwise Up and Down go to adjacent siblings and leave the group only from the first or
	/// last sibling. Left always searches other groups. Right goes to the packing panel when it is
	/// visible, and to other groups otherwise.
	/// </summary>
	void RefreshNavigationForChoice(ChoiceView c)
	{
		var camera = WorldMapGlobe.instance.mainCamera;

		if (camera.GetComponent<GlobeCamera>().cur.interactive)
		{
			RefreshNavigationForChoiceOnGlobe(c);
			return;
		}

		Selectable up = null, down = null, left = null, right = null;
		Transform parent = c.transform.parent;
		int i = c.transform.GetSiblingIndex();

		if (i > 0)
		{
			// If the sibling has no ChoiceView, up stays null.
			up = parent.GetChild(i - 1).GetComponent<ChoiceView>()?.button;
		}

		if (i < parent.childCount - 1)
		{
			down = parent.GetChild(i + 1).GetComponent<ChoiceView>()?.button;
		}

		ChoiceGroupContainerView group = parent.GetComponentInParent<ChoiceGroupContainerView>();
		Vector3[] viewportCorners = new Vector3[4];
		Camera groupCamera = group.transform.GetComponentInParent<Canvas>().worldCamera;
		// Viewport space (0 to 1) lets groups drawn by different canvas cameras be compared.
		Rect choiceRectInViewportSpace = c.rectTransform.GetRectInViewportSpace(groupCamera, viewportCorners);
		if (LOG)
		{
			Debug.Log("[select] current choice rect " + choiceRectInViewportSpace);
		}

		// Overwrites any sibling target. Only the top choice moves up out of its group.
		if (i == 0)
		{
			var choiceView = FindChoice(group, choiceRectInViewportSpace, MoveDirection.Up);
			up = choiceView?.button;
		}

		if (i == parent.childCount - 1)
		{
			var choiceView = FindChoice(group, choiceRectInViewportSpace, MoveDirection.Down);
			down = choiceView?.button;
		}

		{
			var choiceView = FindChoice(group, choiceRectInViewportSpace, MoveDirection.Left);
			left = choiceView?.button;
		}

		{
			// FindPackingPanelEntry also rewires the whole panel so that Left from its options
			// returns to this button.
			right = MonoSingleton<PackingPanel>.Instance.IsVisible
				? FindPackingPanelEntry(c.button, choiceRectInViewportSpace)
				: FindChoice(group, choiceRectInViewportSpace, MoveDirection.Right)?.button;
		}

		// Explicit mode replaces Unity's automatic navigation. A null target blocks movement in
		// that direction.
		c.button.navigation = new Navigation()
		{
			mode = Navigation.Mode.Explicit,
			selectOnDown = down,
			selectOnLeft = left,
			selectOnRight = right,
			selectOnUp = up,
		};
	}

	/// <summary>
	/// Bounding box of every choice in the group, grown edge by edge from the first choice.
	/// Example: x spans 0.1–0.3 and 0.2–0.5 give xMin 0.1 and xMax 0.5. It needs at least one
	/// choice, which is why callers skip empty groups.
	/// </summary>
	private Rect GetRectInViewportSpace(Camera camera, Vector3[] buffer, ChoiceGroupContainerView cgcv)
	{
		Rect rectInCurrentViewportSpace = cgcv.groupView.choiceViews[0].rectTransform.GetRectInViewportSpace(camera, buffer);
		for (var j = 1; j < cgcv.groupView.choiceViews.Count; j++)
		{
			Rect rectInViewportSpace = cgcv.groupView.choiceViews[j].rectTransform.GetRectInViewportSpace(camera, buffer);
			rectInCurrentViewportSpace.xMin = Mathf.Min(rectInCurrentViewportSpace.xMin, rectInViewportSpace.xMin);
			rectInCurrentViewportSpace.xMax = Mathf.Max(rectInCurrentViewportSpace.xMax, rectInViewportSpace.xMax);
			rectInCurrentViewportSpace.yMin = Mathf.Min(rectInCurrentViewportSpace.yMin, rectInViewportSpace.yMin);
			rectInCurrentViewportSpace.yMax = Mathf.Max(rectInCurrentViewportSpace.yMax, rectInViewportSpace.yMax);
		}
		return rectInCurrentViewportSpace;
	}

	/// <summary>
	/// Clips the whole viewport to the side of choiceRect in the given direction. The first pass
	/// picks the nearest group whose box lies fully inside that region. Only if none does, the
	/// second pass accepts groups that overlap it. Returns the choice in the winning group nearest
	/// choiceRect, or null.
	/// </summary>
	ChoiceView FindChoice(ChoiceGroupContainerView originalCgcv, Rect choiceRect, MoveDirection direction)
	{
		if (LOG)
		{
			Debug.LogFormat("[select] FindChoice rect {0} dir {1}", choiceRect, direction);
		}
		var targetRect = new Rect(0f, 0f, 1f, 1f);

		if (direction == MoveDirection.Down)
		{
			// Viewport y grows upward. Example: Down with choiceRect.yMin 0.4 keeps y from 0 to
			// 0.4.
			targetRect.yMax = choiceRect.yMin;
		}
		else if (direction == MoveDirection.Up)
		{
			targetRect.yMin = choiceRect.yMax;
		}
		else if (direction == MoveDirection.Left)
		{
			targetRect.xMax = choiceRect.xMin;
		}
		else if (direction == MoveDirection.Right)
		{
			targetRect.xMin = choiceRect.xMax;
		}

		float lowestDistance = float.MaxValue;
		ChoiceGroupContainerView closest = null;
		var buffer = new Vector3[4];
		foreach (var cgcv in Main.Instance.gameState.choiceContainerViews.Values)
		{
			// Skips the caller's own group and empty groups; GetRectInViewportSpace needs at least
			// one choice.
			if ((cgcv == null) || (cgcv.groupView == null) || (cgcv == originalCgcv) || cgcv.groupView.choiceViews.Count == 0)
			{
				continue;
			}
			Camera camera = cgcv.transform.GetComponentInParent<Canvas>().worldCamera;
			var rectInCurrentViewportSpace = GetRectInViewportSpace(camera, buffer, cgcv);
			if (LOG)
			{
				Debug.LogFormat("[select] FindChoice - checking {0} {1}x{2} contains {3}", cgcv.name, rectInCurrentViewportSpace, targetRect, targetRect.Contains(rectInCurrentViewportSpace));
			}
			if (targetRect.Contains(rectInCurrentViewportSpace))
			{
				var distance = rectInCurrentViewportSpace.Distance(choiceRect);
				if (LOG)
				{
					Debug.LogFormat("[select] FindChoice - distance {0}", distance);
				}
				if (distance < lowestDistance)
				{
					lowestDistance = distance;
					closest = cgcv;
				}
			}
		}

		if (closest == null)
		{
			// no CGCV is fully contained in our target box, we need to find a CGCV, which overlaps,
			// and select the closest choice in that CGCV.
			foreach (var cgcv in Main.Instance.gameState.choiceContainerViews.Values)
			{
				if ((cgcv == null) || (cgcv.groupView == null) || (cgcv == originalCgcv) || cgcv.groupView.choiceViews.Count == 0)
				{
					continue;
				}
				Camera camera = cgcv.transform.GetComponentInParent<Canvas>().worldCamera;
				var rectInCurrentViewportSpace = GetRectInViewportSpace(camera, buffer, cgcv);
				if (LOG)
				{
					Debug.LogFormat("[select] FindChoice - checking {0} {1}x{2} overlaps {3}", cgcv.name, rectInCurrentViewportSpace, targetRect, rectInCurrentViewportSpace.Overlaps(targetRect));
				}
				if (rectInCurrentViewportSpace.Overlaps(targetRect))
				{
					var distance = rectInCurrentViewportSpace.Distance(choiceRect);
					if (LOG)
					{
						Debug.LogFormat("[select] FindChoice - distance {0}", distance);
					}
					if (distance < lowestDistance)
					{
						lowestDistance = distance;
						closest = cgcv;
					}
				}
			}
		}

		ChoiceView closestChoice = null;
		// Reset because distances are now measured to single choices, not to group boxes.
		lowestDistance = float.MaxValue;
		if (closest != null)
		{
			Camera closestCamera = closest.transform.GetComponentInParent<Canvas>().worldCamera;
			foreach (var c in closest.groupView.choiceViews)
			{
				var distance = c.rectTransform.GetRectInViewportSpace(closestCamera, buffer).Distance(choiceRect);
				if (distance < lowestDistance)
				{
					lowestDistance = distance;
					closestChoice = c;
				}
			}
		}
		return closestChoice;
	}

	/// <summary>
	/// Uses the same sibling rules as RefreshNavigationForChoice. Targets in other groups come from
	/// the map position of the container's attached MapAttacher.
	/// </summary>
	void RefreshNavigationForChoiceOnGlobe(ChoiceView c)
	{
		ChoiceView up = null, down = null, left = null, right = null;
		Transform parent = c.transform.parent;
		int i = c.transform.GetSiblingIndex();

		if (i > 0)
		{
			up = parent.GetChild(i - 1).GetComponent<ChoiceView>();
		}

		if (i < parent.childCount - 1)
		{
			down = parent.GetChild(i + 1).GetComponent<ChoiceView>();
		}

		LatLon mapLatlon = parent.GetComponentInParent<ChoiceGroupContainerView>()
			.GetComponent<UIAttacher>().attach.GetComponent<MapAttacher>().latlon;
		if (LOG)
		{
			Debug.Log("[select] current choice pos " + mapLatlon);
		}

		if (i == 0)
		{
			up = FindChoiceOnGlobe(c, mapLatlon, MoveDirection.Up);
		}

		if (i == parent.childCount - 1)
		{
			down = FindChoiceOnGlobe(c, mapLatlon, MoveDirection.Down);
		}

		// Left and Right always search other groups, even when there are siblings.
		left = FindChoiceOnGlobe(c, mapLatlon, MoveDirection.Left);
		right = FindChoiceOnGlobe(c, mapLatlon, MoveDirection.Right);

		c.button.navigation = new Navigation()
		{
			mode = Navigation.Mode.Explicit,
			selectOnDown = down?.button,
			selectOnLeft = left?.button,
			selectOnRight = right?.button,
			selectOnUp = up?.button,
		};
	}

	/// <summary>
	/// Skips the group that holds originalChoice. Up needs a strictly greater latitude and Down a
	/// strictly smaller one; Left and Right accept any latitude. Up and Down rank by the globe's
	/// distance calculation. Left and Right rank by longitude travelled in that direction.
	/// </summary>
	ChoiceView FindChoiceOnGlobe(ChoiceView originalChoice, LatLon choiceLatLon, MoveDirection direction)
	{
		if (LOG)
		{
			Debug.LogFormat("[select] FindChoice latlon {0} dir {1}", choiceLatLon, direction);
		}

		float lowestDistance = float.MaxValue;
		ChoiceGroupContainerView closest = null;
		foreach (var cgcv in Main.Instance.gameState.choiceContainerViews.Values)
		{
			if ((cgcv == null) || (cgcv.groupView == null) || cgcv.groupView.choiceViews.Count == 0 || cgcv.groupView.choiceViews.Contains(originalChoice))
			{
				continue;
			}

			var latlon = (LatLon)cgcv.GetComponent<UIAttacher>().attach.GetComponent<MapAttacher>().latlon;
			var checkUp = latlon.lat > choiceLatLon.lat;
			var checkDown = latlon.lat < choiceLatLon.lat;
			// For Left and Right both conditions are true, so every group is considered.
			if ((direction != MoveDirection.Down || checkDown) && (direction != MoveDirection.Up || checkUp))
			{
				var distance = 0f;
				if (direction == MoveDirection.Left)
				{
					// Wrapped to 0–360 eastward or westward. Example: Right from lon 170 to lon
					// -170 gives -340 + 360 = 20.
					distance = choiceLatLon.lon - latlon.lon;
					if (distance < 0)
					{
						distance += 360;
					}
				}
				else if (direction == MoveDirection.Right)
				{
					distance = latlon.lon - choiceLatLon.lon;
					if (distance < 0)
					{
						distance += 360;
					}
				}
				else
				{
					distance = WorldMapGlobe.instance.calc.Distance(choiceLatLon, latlon);
				}

				if (distance < lowestDistance)
				{
					lowestDistance = distance;
					closest = cgcv;
				}
			}
		}

		// The group's first choice is taken, not the one nearest the caller.
		return closest != null ? closest.groupView.choiceViews[0] : null;
	}

	/// <summary>
	/// Finds the panel button nearest originalRect in the UI camera's viewport, leaving out the
	/// exit button. Returns null without rewiring the panel when no button is interactable.
	/// </summary>
	Selectable FindPackingPanelEntry(Selectable orig, Rect originalRect)
	{
		var options = MonoSingleton<PackingPanel>.Instance.GetComponentsInChildren<Button>().Where(s => s.interactable).ToArray();
		float lowestDistance = float.MaxValue;
		if (options.Length == 0)
		{
			return null;
		}

		Selectable closestSelectable = null;
		var buffer = new Vector3[4];
		var camera = MonoSingleton<Main>.Instance.gameState.uiCamera;
		foreach (var s in options)
		{
			if (s == MonoSingleton<PackingPanel>.Instance.exitButton.GetComponent<Button>())
			{
				continue;
			}

			var distance = ((RectTransform)s.transform).GetRectInViewportSpace(camera, buffer).Distance(originalRect);
			if (distance < lowestDistance)
			{
				lowestDistance = distance;
				closestSelectable = s;
			}
		}

		// Rewires the panel with orig as the way back.
		SetupPackingPanel(orig);

		return closestSelectable;
	}

	/// <summary>
	/// Returns null for an empty array. Rects are taken in the UI camera's viewport.
	/// </summary>
	Selectable FindClosest(Selectable[] selectables, Selectable source)
	{
		Camera camera = MonoSingleton<Main>.Instance.gameState.uiCamera;
		var buffer = new Vector3[4];
		Rect sourceRect = ((RectTransform)source.transform).GetRectInViewportSpace(camera, buffer);
		float lowestDistance = float.MaxValue;
		Selectable closest = null;
		foreach (var s in selectables)
		{
			var distance = ((RectTransform)s.transform).GetRectInViewportSpace(camera, buffer).Distance(sourceRect);
			if (distance < lowestDistance)
			{
				lowestDistance = distance;
				closest = s;
			}
		}

		return closest;
	}

	/// <summary>
	/// Builds three explicit grids. Options is a vertical list: Left returns to orig, Right goes to
	/// the nearest backpack button, and Down past the end goes to the nearest bag. Backpack is a
	/// vertical list: Left goes to the nearest option, or orig when there are none, and Right is
	/// blocked. Bags form a row whose Up goes to the last backpack entry, else the last option,
	/// else orig.
	/// </summary>
	void SetupPackingPanel(Selectable orig)
	{
		// Interactable buttons not named "DESTROYED" count, in child order.
		var options = MonoSingleton<PackingPanel>.Instance.options.GetComponentsInChildren<Button>()
			.Where(s => s.interactable && s.name != "DESTROYED").ToArray();
		var backpack = MonoSingleton<PackingPanel>.Instance.backpack.GetComponentsInChildren<Button>()
			.Where(s => s.interactable && s.name != "DESTROYED").ToArray();
		var bags = MonoSingleton<PackingPanel>.Instance.buttons.GetComponentsInChildren<Button>()
			.Where(s => s.interactable && s.name != "DESTROYED").ToArray();

		Debug.LogFormat("[keyboard] SetupPackingPanel: {0} opts {1} backpack {2} bags", options.Length, backpack.Length, bags.Length);

		for (var i = 0; i < options.Length; ++i)
		{
			Button o = options[i];
			o.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,

				selectOnDown = (i < options.Length - 1) ? options[i + 1] : FindClosest(bags, options[i]),
				selectOnLeft = orig,
				selectOnRight = FindClosest(backpack, options[i]),
				selectOnUp = i > 0 ? options[i - 1] : null
			};
		}

		for (var i = 0; i < backpack.Length; ++i)
		{
			Button o = backpack[i];
			o.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,

				selectOnDown = (i < backpack.Length - 1) ? backpack[i + 1] : FindClosest(bags, backpack[i]),
				selectOnLeft = options.Length == 0 ? orig : FindClosest(options, backpack[i]),
				selectOnRight = null,
				selectOnUp = i > 0 ? backpack[i - 1] : null
			};
		}

		for (var i = 0; i < bags.Length; ++i)
		{
			Button b = bags[i];
			b.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,

				selectOnDown = null,
				selectOnLeft = i > 0 ? bags[i - 1] : options.Length > 0 ? options[options.Length - 1] : orig,
				selectOnRight = i < bags.Length - 1 ? bags[i + 1] : null,
				selectOnUp = backpack.Length == 0 ? options.Length > 0 ? options[options.Length - 1] : orig : backpack[backpack.Length - 1]
			};
		}
	}

	/// <summary>
	/// The active choice, or null when there is none, becomes the panel's return target. Focus then
	/// moves to the first Selectable under gameObject.
	/// </summary>
	internal void OnInventoryItemSelected(UnityEngine.GameObject gameObject)
	{
		SetupPackingPanel(activeChoice ? activeChoice.button : null);
		SetSelectedGameElement(gameObject.GetComponentInChildren<UnityEngine.UI.Selectable>().gameObject);
	}
}
