/*
 * A singleton component holding a client ID and secret set in the inspector.
 */
using UnityEngine;
using UnityEngine.Networking;
using Galaxy.Api;

[DisallowMultipleComponent]
public class GogWrapper : MonoSingleton<GogWrapper> {
    public string clientID;
    public string clientSecret;
}
