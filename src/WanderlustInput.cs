/*
 * Maps game actions to platform input. On Switch each query returns the matching
 * SwitchInputController flag. On tvOS, submit comes from AppleTVInputController's consumed press
 * and skip uses the separate "tvOS.Skip" button. Elsewhere, Unity's Input.GetButtonDown on named
 * buttons is used, which is true only in the frame the button goes down.
 */
using UnityEngine;

public static class WanderlustInput
{
    private static string skipButton
    {
        get
        {
            if(WanderlustPlatform.currentPlatform == Platform.tvOS)
            {
                return "tvOS.Skip";
            }
            return "Skip";
        }
    }

    public static bool SkipButtonPressed
    {
        get
        {
            if (WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.skipPressed;
            }
            return Input.GetButtonDown(skipButton);
        }
    }

    public static bool SubmitButtonPressed
    {
        get
        {
            if(WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.submitPressed;
            }
            if(WanderlustPlatform.currentPlatform == Platform.tvOS)
            {
                // Reading this consumes the tvOS press, so only the first caller in a frame sees
                // true.
                return MonoSingleton<AppleTVInputController>.Instance.submitPressed;
            }
            return Input.GetButtonDown("Submit");
        }
    }

    public static bool CancelButtonPressed
    {
        get
        {
            if(WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.cancelPressed;
            }
            // Cancel exists only on Switch; every other platform returns false.
            return false;
        }
    }

    public static bool PauseButtonPressed
    {
        get
        {
			// The editor check runs first, so in the editor neither the Switch flag nor the
			// Debug/Pause fallback is used.
			if( Application.isEditor ) {
				return Input.GetButtonDown("Pause");
			}
            if (WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.pausePressed;
            }
			// The shared "Debug/Pause" button pauses only while debug is off. While debug is on,
			// it is reported by DebugButtonPressed instead.
			return Input.GetButtonDown("Pause") || (Input.GetButtonDown("Debug/Pause") && !WanderlustDebugParadise.allowDebug);
		}
    }

    public static bool InventoryButtonPressed
    {
        get
        {
            if (WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.inventoryPressed;
            }
            return Input.GetButtonDown("Inventory");
        }
    }
    
    public static bool DebugButtonPressed
    {
        get
        {
		    // This gate runs before the platform check, so the Switch debug flag is also ignored
		    // while debug is not allowed.
		    if(!WanderlustDebugParadise.allowDebug) return false;
            if (WanderlustPlatform.currentPlatform == Platform.Switch)
            {
                return MonoSingleton<SwitchInputController>.Instance.debugPressed;
            }
			return Input.GetButtonDown("Debug/Pause");
        }
    }

    /// <summary>
    /// The body is empty, so calling it has no effect.
    /// </summary>
    public static void SetupInput()
    {
    }
}
