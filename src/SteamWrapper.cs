/*
 * Declares a singleton component type with no members of its own.
 */
using SteamworksWrapper;
using UnityEngine;
using UnityEngine.Networking;

public class SteamWrapper : MonoSingleton<SteamWrapper> {
}
