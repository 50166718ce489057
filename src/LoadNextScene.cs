/*
 * Waits one frame after Start, then loads every scene in sceneNames additively, in array order, on
 * top of the scenes already open.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadNextScene : MonoBehaviour
{
    public string[] sceneNames;

    private IEnumerator Start()
    {
        yield return null;
        foreach (string sceneName in sceneNames)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
        }
    }
}
