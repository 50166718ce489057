/*
 * Serializable pairing of a platform with the publisher name and splash sprite for it.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformPublisher
{
  public Platform platform;
  public string publisherName = "Northbrook Studio";
  public UnityEngine.Sprite publisherSplashScreen;
}
