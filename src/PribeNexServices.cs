/*
 * Fetches settings for a link button from a web service and stores them in a shared static object
 * that other code reads. GetLink is a coroutine. It builds a query from the platform, product
 * short name, store and a build string, waits for the request, and parses the plain-text reply as
 * key=value lines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public static class PribeNexServices
{
    /// <summary>
    /// Defaults shown until a reply changes them; Show stays false until a reply turns it on.
    /// </summary>
    public class AdButtonData
    {
        public bool Show;
        public string Link = "http://storylinks.example";
        public string horizText = "MORE STORIES…";
        public string vertText = "MORE…";
    }

    public static AdButtonData adButtonData = new AdButtonData();

    public static IEnumerator GetLink()
    {
        string URL = "https://api.storylinks.example/query.php?query=storelink&platform=" + UnityWebRequest.EscapeURL(WanderlustPlatform.currentPlatform.ToString())
            + "&source=" + UnityWebRequest.EscapeURL(InitializerData.Instance.product.shortName)
            + "&store=" + UnityWebRequest.EscapeURL(StorePlatform.GOG.ToString())
            + "&version=" + UnityWebRequest.EscapeURL("1.1.13.2003271410");

        Debug.Log("Asking URL: " + URL);

        using (UnityWebRequest www = UnityWebRequest.Get(URL))
        {
            yield return www.SendWebRequest();

            Debug.Log("Received URL: done " + www.isDone + " error code " + www.error + " result " + www?.downloadHandler?.text);
            string resp = www.isDone ? www?.downloadHandler?.text : null;
            // An empty or whitespace reply, or none at all, hides the button; the other fields
            // keep their previous values.
            if (string.IsNullOrWhiteSpace(resp))
            {
                Debug.LogError("Received data was empty");
                adButtonData.Show = false;
                yield break;
            }

            foreach (string line in resp.Split('\n'))
            {
                // A split limit of 2 keeps any further '=' in the value, so "link=a=b" gives the
                // value "a=b". Lines without '=' and unknown keys are skipped.
                string[] kv = line.Split(new[] { '=' }, 2);
                if (kv.Length >= 2)
                {
                    string key = kv[0];
                    string value = kv[1];

                    // When a key repeats, the last line wins.
                    if (key == "link")
                    {
                        adButtonData.Link = value;
                    }
                    else if (key == "show")
                    {
                        // Only the exact value "show" turns the button on; any other value turns
                        // it off.
                        adButtonData.Show = value == "show";
                    }
                    else if (key == "horiz")
                    {
                        adButtonData.horizText = value;
                    }
                    else if (key == "vert")
                    {
                        adButtonData.vertText = value;
                    }
                }    
            }
        }
    }
}
