/*
 * A named UI panel that registers itself with the game state on Start, sets the game state's
 * storyBlockedByUI flag when shown, and clears it when hidden.
 */
using UnityEngine;

public class BasicPanel : MonoBehaviour {
    public string Name;

    void Start () {
        MonoSingleton<Main>.Instance.gameState.RegisterBasicPanel(this, Name);
    }

    public void Show() {
        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = true;
        gameObject.SetActive(true);
    }

    public void Hide() {
        MonoSingleton<Main>.Instance.gameState.storyBlockedByUI = false;
        gameObject.SetActive(false);
    }
}
