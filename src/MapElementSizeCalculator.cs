/*
 * Measures a map choice container together with its attached widget in UI units, for placement and
 * overlap checks. GetSize adds the choices height to the widget height and takes the wider of the
 * two, caching choicesSize and widgetSize on the way. The extent, bounds and centre methods read
 * those cached fields after calling GetSize. GetDistance returns the gap between separated boxes,
 * or the negative overlap area when they intersect.
 */
using UnityEngine;

public class MapElementSizeCalculator : UIMonoBehaviour {

	public MapElementSizeCalculator debugTarget;

	/// <summary>
	/// The full margin is added to the whole size; each extent adds half of it again.
	/// </summary>
	public const int ELEMENT_MARGIN = 20;
	
	private UIAttacher uiAttacher;
	private Vector2 choicesSize;
	private Vector2 widgetSize;

	public Vector2 LatLon => choiceGroupContainerView.latlon;
	public ChoiceGroupContainerView choiceGroupContainerView { get; private set; }
	/// <summary>
	/// Counts as hidden when the container is unattached or the widget's CanvasGroup alpha is
	/// exactly 0.
	/// </summary>
	public bool IsHidden => uiAttacher.attach == null || uiAttacher.attach.GetComponent<CanvasGroup>().alpha == 0f;

	private void Awake() {
		choiceGroupContainerView = GetComponent<ChoiceGroupContainerView>();
		uiAttacher = GetComponent<UIAttacher>();
	}

	public Vector2 TopLeftExtentsFromPin => GetExtentsFromPin(false, true);

	public Vector2 BottomRightExtentsFromPin => GetExtentsFromPin(true, false);

	/// <summary>
	/// Distance from the widget pivot (the pin) to one corner. Example for width: choices 100 wide,
	/// widget 200, pivot x 0.5, no offset: GetSize gives 220, times 0.5 is 110, plus 10 margin is
	/// 120. With choices 300 wide instead: 150 + 0·200 + 10 = 160.
	/// </summary>
	private Vector2 GetExtentsFromPin(bool reverseXPivot, bool reverseYPivot) {
		Vector2 size = GetSize();
		if (uiAttacher.attach == null) {
			return size / 2;
		}

		// First, discover size of width we need from pin
		Vector2 widgetPivot = uiAttacher.attach.pivot;
		float pivotX = reverseXPivot ? 1.0f - widgetPivot.x : widgetPivot.x;
		if (choicesSize.x < widgetSize.x) {
			size.x *= pivotX;
		} else {
			size.x = choicesSize.x / 2 + (pivotX - 0.5f) * widgetSize.x;
		}

		// Second, find height for the widget, 
		float widgetHeight = widgetSize.y;
		// The top side holds only the widget part above the pivot; the bottom side adds the whole
		// choices height.
		if (reverseYPivot) size.y = widgetHeight * (1f - widgetPivot.y);
		else size.y = widgetHeight * widgetPivot.y + choicesSize.y;

		size = ApplyOffset(reverseXPivot, reverseYPivot, size);

		return size + Vector2.one * ELEMENT_MARGIN / 2;
	}

	/// <summary>
	/// Widens the side toward which the MapAttacher offset pushes: positive x widens the right
	/// extent, negative x the left; positive y widens the top, negative y the bottom.
	/// </summary>
	private Vector2 ApplyOffset(bool reverseXPivot, bool reverseYPivot, Vector2 size) {
		Vector2 uiOffset = uiAttacher.attach.GetComponent<MapAttacher>().offset;
		if (reverseXPivot && uiOffset.x > 0f) {
			size.x += uiOffset.x;
		} else if (!reverseXPivot && uiOffset.x < 0f) {
			size.x -= uiOffset.x;
		}

		if (reverseYPivot && uiOffset.y > 0f) {
			size.y += uiOffset.y;
		} else if (!reverseYPivot && uiOffset.y < 0f) {
			size.y -= uiOffset.y;
		}

		return size;
	}

	public Vector2 GetCenterLatLon(Vector2 uiToLatlon) {
		Vector2 latLon = LatLon;
		// Half the difference of the two extents is the box centre's offset from the pin; it is
		// swapped with SwapCoordinates and scaled componentwise by uiToLatlon.
		Vector2 uiPosition = new Vector2(BottomRightExtentsFromPin.x - TopLeftExtentsFromPin.x, TopLeftExtentsFromPin.y - BottomRightExtentsFromPin.y) / 2;
		if (uiAttacher != null && uiAttacher.attach != null) {
			MapAttacher mapAttacher = uiAttacher.attach.GetComponent<MapAttacher>();
			latLon += mapAttacher.latLonOffset;
			uiPosition += mapAttacher.offset;
		}
		return latLon + uiPosition.SwapCoordinates() * uiToLatlon;
	}

	public Vector2 GetSize() {
		Vector2 size = Vector2.zero;

		if (choiceGroupContainerView.groupView != null) {
			size += GetChoicesSize(choiceGroupContainerView.groupView);
		}

		if (uiAttacher != null && uiAttacher.attach != null) {
			size = AddWidgetSize(size);
		}

		// The margin is added only when something was measured, so an empty element stays
		// zero-sized.
		if (size != Vector2.zero) size += Vector2.one * ELEMENT_MARGIN;
		return size;
	}

	public Bounds GetBounds() {
		Vector2 size = GetSize();
		// The bottom edge sits choicesSize.y below the anchored position, using the value GetSize
		// just refreshed.
		return new Bounds(
			new Vector3(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - choicesSize.y + 0.5f * size.y, 0),
			size
		);
	}

	/// <summary>
	/// Example: two 100×100 boxes overlapping 20 in x and 100 in y return -2000; boxes that only
	/// touch return 0.
	/// </summary>
	public float GetDistance(MapElementSizeCalculator other) {
		var bounds = GetBounds();
		var otherBounds = other.GetBounds();

		if (!bounds.Intersects(otherBounds)) {
			return (bounds.ClosestPoint(otherBounds.center) - otherBounds.ClosestPoint(bounds.center)).magnitude;
		} else {
			Rect rect = Rect.MinMaxRect(bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
			Rect otherRect = Rect.MinMaxRect(otherBounds.min.x, otherBounds.min.y, otherBounds.max.x, otherBounds.max.y);
			Vector2 overlain = rect.Intersect(otherRect).size;
			return -overlain.x * overlain.y;
		}
	}

	/// <summary>
	/// The rect covers the choices alone, positioned by the container's pivot; Rect.zero when there
	/// is no container or group view.
	/// </summary>
	public Rect GetChoicesRect() {
		if (choiceGroupContainerView == null || choiceGroupContainerView.groupView == null) {
			return Rect.zero;
		}

		var size = GetChoicesSize(choiceGroupContainerView.groupView);
		
		return new Rect(choiceGroupContainerView.rectTransform.anchoredPosition - size*choiceGroupContainerView.rectTransform.pivot, size);
	}
	
	[ContextMenu("Debug distance")]
	public void DebugDistance() {
		Debug.Log(GetDistance(debugTarget));
	}

	[ContextMenu("Debug top left extents")]
	public void DebugTopLeftExtents() {
		Debug.Log(TopLeftExtentsFromPin.ToStringPrecise());
	}

	[ContextMenu("Debug bottom right extents")]
	public void DebugBottomRightExtents() {
		Debug.Log(BottomRightExtentsFromPin.ToStringPrecise());
	}

	private Vector2 AddWidgetSize(Vector2 size) {
		widgetSize = uiAttacher.attach.rect.size;
		size.y += widgetSize.y;
		size.x = Mathf.Max(size.x, widgetSize.x);
		return size;
	}

	/// <summary>
	/// Width is that of the widest choice and height the group's own rect height; both are 0 when
	/// there are no choices. The cached field is reset on each call.
	/// </summary>
	private Vector2 GetChoicesSize(ChoiceGroupView choiceGroup) {
		choicesSize = Vector2.zero;
		if (choiceGroup.choiceViews.Count > 0) {
			foreach (ChoiceView choiceView in choiceGroup.choiceViews) {
				choicesSize.x = Mathf.Max(choicesSize.x, choiceView.rectTransform.GetWidth());
			}
			choicesSize.y = choiceGroup.rectTransform.GetHeight();
		}
		return choicesSize;
	}
}
