/*
 * Singleton holding inspector-assigned prefabs, materials, sprites, cursor textures and a movement
 * curve, so other scripts reach shared assets through one instance. ExecuteInEditMode makes its
 * Unity callbacks run in the editor outside play mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Prefabs : MonoSingleton<Prefabs>
{
  [Header("Content views")]
  public ContentView emotionViewPrefab;
  public ContentView choiceMarginViewPrefab;
  public ChevronButtonView chevronViewPrefab;
  public GameObject contentBottomPrefab;
  public ContentView gameplayInfoViewPrefab;

  [Header("Description on the map")]
  public DescriptionWidget descriptionWidgetPrefab;
  public Transform descriptionWidgetElementPrefab, descriptionWidgetHeaderPrefab;

  public DescriptionWidget mappinWidgetPrefab;
  public DescriptionWidget mappinWidgetEndRoutePrefab;
  public Transform mappinWidgetElementPrefab, mappinWidgetHeaderPrefab;

  [Header("Routes")]
  public Material RouteMaterial_Default;
  public Material RouteMaterial_Dotted;

  [Header("Map icons")]
  public MapAttacher playerLocationIndicatorPrefab;
  public MapAttacher playerLocationIndicatorPrefab_Trip;

  [Header("Packing UI")]
  public HeaderWidget      inventoryHeaderPrefab;
  public InventoryItemWidget      inventoryItemPrefab;
  public InventoryButton inventoryButtonPrefab;
  public Image             inventoryIconPrefab;

  [Header("HUD")]
  public Sprite stressIcon, energyIcon, zoomInIcon, zoomOutIcon;

  [Header("Experimental")]
  public SLayout wordPrefab;

  [Header("Hardware Cursors")]
  public Texture2D cursor;
  public Texture2D cursorButtonOver;
  public Texture2D cursorButtonPressed;

  [Header("Story Pack Chooser")]
  public HeaderWidget      packHeaderPrefab;
  public InventoryItemWidget      packItemPrefab;

  [Header("Path movement params")]
  public AnimationCurve    movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
}
