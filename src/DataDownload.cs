/*
 * Fetches a URL repeatedly until a listener accepts the result, then destroys itself. The typical
 * use is Create(url).SetLoadListener(f). Start runs on a later frame, so a listener set in the
 * same frame is in place before the first request.
 */
using UnityEngine;
using System.Collections;
using System;

public class DataDownload : MonoBehaviour {

    string url;

    Func<string, bool> loadListener;

    public static DataDownload Create(string url)
    {

        GameObject go = new GameObject("~DataDownload");
        DontDestroyOnLoad(go);

        DataDownload download = go.AddComponent<DataDownload>();
        download.url = url;
        return download;
    }

    public DataDownload SetLoadListener(Func<string, bool> loadListener)
    {
        this.loadListener = loadListener;
        return this;
    }

	void Start () {
        StartCoroutine(loadData());
	}

    IEnumerator loadData()
    {

        while(true) {

            // A fresh random GUID is added as a query value on every attempt, so no cached copy is
            // returned.
            string fileUrl = url + "?v=" + (Guid.NewGuid().ToString("N"));
            WWW www = new WWW(fileUrl);
            yield return www;
            try
            {

                // On success the listener gets the text; on error it gets null. Returning true
                // stops the loop, and returning false retries. An exception thrown by the listener
                // is swallowed and treated as a retry.
                if (www.error == null)
                {
                    if (invokeLoadListener(www.text))
                    {
                        break;
                    }

                }
                else
                {
                    if (invokeLoadListener(null))
                    {
                        break;
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                www.Dispose();
            }
            // Waits 2 seconds between attempts, with no limit on how many attempts are made.
            yield return new WaitForSeconds(2.0f);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// With no listener set, every result counts as accepted, so only one request is made.
    /// </summary>
    bool invokeLoadListener(string loadedText)
    {
        if (loadListener == null)
        {
            return true;
        }

        return loadListener(loadedText);
    }
}
