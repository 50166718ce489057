/*
 * Exposes per-action press flags that WanderlustInput returns directly on Switch, instead of
 * querying Unity's named input buttons.
 */
using UnityEngine;

public class SwitchInputController : MonoSingleton<SwitchInputController>
{
    [HideInInspector] public bool pausePressed;
    [HideInInspector] public bool skipPressed;
    [HideInInspector] public bool submitPressed;
    [HideInInspector] public bool inventoryPressed;
    [HideInInspector] public bool debugPressed;
    [HideInInspector] public bool cancelPressed;
}
