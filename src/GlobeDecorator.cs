/*
 * A singleton that switches off its own GameObject at Start.
 */
using UnityEngine;

public class GlobeDecorator : MonoSingleton<GlobeDecorator> {

    void Start() {
        gameObject.SetActive(false);
    }
}
