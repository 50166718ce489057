/*
 * Collects the lat/lon of every MapAttacher under the given parent, with duplicates removed.
 * Returns null when no parent was given.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapAttachersLatlonsProvider : ILatlonsProvider
{
	private readonly Transform mapWidgetsParent;

	public MapAttachersLatlonsProvider(Transform mapWidgetsParent)
	{
		this.mapWidgetsParent = mapWidgetsParent;
	}

	public IList<Vector2> GetLatlons()
	{
		if (mapWidgetsParent == null)
		{
			return null;
		}

		return new List<Vector2>(mapWidgetsParent.GetComponentsInChildren<MapAttacher>().Select(m => m.latlon).Distinct());
	}
}
