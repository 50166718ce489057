/*
 * A MonoBehaviour whose Start and Update bodies are empty, so adding it to a GameObject changes
 * nothing at runtime.
 */
using UnityEngine;
using SubjectNerd.Utilities;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utils;
using System;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Factories;
using Mapbox.Unity.MeshGeneration.Modifiers;
using Vector2d = Mapbox.Utils.Vector2d;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Random = UnityEngine.Random;

public class AnimalMarker : MonoBehaviour {
	void Start () {
	}

	void Update () {
	}
}
