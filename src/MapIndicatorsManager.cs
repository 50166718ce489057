/*
 * Keeps one pooled MapIndicator per choice container under targetsParent, including inactive
 * containers. ShowIndicators reuses indicators already among those children, spawns missing ones,
 * trims extras from the end and pairs them with containers by index. HideAllIndicators despawns
 * only those in its list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapIndicatorsManager : MonoBehaviour {
	/// <summary>
	/// Placement rects for indicators: the full map, and a shorter one used while additional
	/// choices are visible.
	/// </summary>
	public static readonly Rect fullMapRect = new Rect(-520, -305, 1040, 610);
	public static readonly Rect mapWithAdditionalChoicesRect = new Rect(-520, -190, 1040, 500);

	public ObjectPool indicatorPool;

	public RectTransform viewport;
	public RectTransform targetsParent;

	public AdditionalMapChoicesVisibleCheck additionalMapChoicesVisible;

	private List<MapIndicator> indicators = new List<MapIndicator>();

	public void HideAllIndicators() {
		foreach (MapIndicator indicator in indicators) {
			ObjectPool.Despawn(indicator.transform);
		}
		indicators.Clear();
	}

	public void ShowIndicators() {
		indicators.Clear();
		ChoiceGroupContainerView[] mapchoiceViews = targetsParent.GetComponentsInChildren<ChoiceGroupContainerView>(true);
		targetsParent.GetComponentsInChildren(true, indicators);

		// When indicators outnumber containers, RemoveSurplusIndicators trims the extra ones from
		// the end.
		indicatorPool.Spawn<MapIndicator>(targetsParent, mapchoiceViews.Length - indicators.Count, indicators);
		RemoveSurplusIndicators(mapchoiceViews.Length, indicators);

		for (int i = 0; i < mapchoiceViews.Length; i++) {
			indicators[i].SetTarget(mapchoiceViews[i], viewport);
			indicators[i].transform.SetAsLastSibling();
			indicators[i].additionalMapChoicesVisible = additionalMapChoicesVisible;
		}
	}

	private void RemoveSurplusIndicators(int targetCount, List<MapIndicator> indicators) {
		while (indicators.Count > targetCount) {
			ObjectPool.Despawn(indicators[indicators.Count - 1].transform);
			indicators.RemoveAt(indicators.Count - 1);
		}
	}
}
