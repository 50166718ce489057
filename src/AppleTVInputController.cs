/*
 * Handles the submit button on tvOS: it turns a Return or joystick button 14 key-up into a
 * one-shot press and sends it to the selected UI element as a submit event. On other platforms the
 * component disables itself in Start. Reading submitPressed consumes the press. Whenever a
 * Selectable is selected, LateUpdate reads it first, so later readers see false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AppleTVInputController : MonoSingleton<AppleTVInputController>
{
    private bool submitPressedLastFrame;
    private bool submitPressedThisFrame;

    internal bool submitPressed
    {
        get
        {
            // This is a rising-edge test. It is true only when this frame had a key-up and the
            // press has not yet been consumed. Setting the last-frame flag consumes it, so a
            // second read in the same frame returns false.
            bool pressed = !submitPressedLastFrame && submitPressedThisFrame;
            if(pressed) submitPressedLastFrame = true;
            return pressed;
        }
    }

    private void Start()
    {
        if(WanderlustPlatform.currentPlatform != Platform.tvOS)
        {
            enabled = false;
        }
    }

    private void LateUpdate()
    {
        submitPressedLastFrame = submitPressedThisFrame;
        submitPressedThisFrame = Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.JoystickButton14);

        GameObject selection = EventSystem.current.currentSelectedGameObject;
        if (selection != null && selection.GetComponent<Selectable>() != null)
        {
            if (submitPressed)
            {
                ExecuteEvents.Execute(selection, new BaseEventData(EventSystem.current),  ExecuteEvents.submitHandler);
            }
        }
    }
}
