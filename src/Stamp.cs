/*
 * Shows a stamp only if its id is among the unlocked stamps. It can further require that the last
 * story matches showOnlyIfLatestStory, or that this stamp was the most recently unlocked. When no
 * _MaskUV is set, it picks a random one.
 */
using UnityEngine;
using UnityEngine.UI;

public class Stamp : UIMonoBehaviour {

	public string stampId = "";
	public bool showOnlyIfLatest = false;
	public string showOnlyIfLatestStory = "";

	public Vector4 maskUV;

	public void Init() {
		gameObject.SetActive (true);
		if (maskUV == Vector4.zero)
			for (int i = 0; i < 4; ++i)
				maskUV [i] = UnityEngine.Random.Range (0f, 1f);
		GetComponent<Image> ().material.SetColor("_MaskUV", maskUV);

		StringList unlockedStamps = Main.Instance.gameState.unlockedStamps;
		if (!unlockedStamps.Contains (stampId)) {
			gameObject.SetActive (false);
			return;
		}

		// A story filter takes precedence, and showOnlyIfLatest is checked only when no story is
		// named.
		if (showOnlyIfLatestStory != "") {
			if (Main.Instance.endState.lastStory.id != showOnlyIfLatestStory) {
				gameObject.SetActive (false);
				return;
			}
		} else if (showOnlyIfLatest) {
			if (unlockedStamps.Length == 0 || unlockedStamps [unlockedStamps.Length - 1] != stampId) {
				gameObject.SetActive (false);
				return;
			}
		}

	}

}
