using System.Collections.Generic;
using UnityEngine;

// The map points WorldCameraOperator frames; null when there are none.
public interface ILatlonsProvider {
    IList<Vector2> GetLatlons();
}
