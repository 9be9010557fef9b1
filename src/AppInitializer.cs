/*
 * Bootstraps the app once per run. It creates a persistent GameObject that carries this component,
 * then starts analytics, ads, audio, sign-in and push messaging. It unpacks the bundled stage data
 * on first run and preloads the saved stage tables. While the app runs, the same object saves all
 * pending data whenever the app is paused or quits. It also downloads a share image once, if that
 * file is missing, and counts each start as a launch.
 */
using UnityEngine;
using System.IO;
using System.Collections;

public class AppInitializer : MonoBehaviour {

    static GameObject go;

    static GameObject adCanvas;

    [RuntimeInitializeOnLoadMethod]
    public static void Initialize()
    {
        // Destroys any object left from an earlier call, so at most one initializer object exists.
        if (go != null)
        {
            Destroy(go);
        }

        go = new GameObject("~AppInitializer");
        // AddComponent runs Awake right away, so the share-image check starts here, before the
        // setup below.
        go.AddComponent<AppInitializer>();
        DontDestroyOnLoad(go);

        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 30;

        GameObject gav4 = Instantiate(Resources.Load<GameObject>("GAv4"));
        gav4.transform.SetParent(go.transform);

        Properties.LoadData();

        AudioManager.Prepare();

        AdManager.Initialize();

        GameCenterManager.Login(null);

        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.NONE, OneSignal.LOG_LEVEL.NONE);
        AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        Countly.Instance.Initialize("https://analytics.example", "YOUR_COUNTLY_APP_KEY", true);
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER");

        // This must come before PreLoad, because it writes the stage data file that PreLoad then
        // reads.
        loadResourceData();
        DataSerializer.PreLoad(new string[] {
            DataKeys.StageDataDict.ToString(),
            DataKeys.StageStatusDict.ToString()
        });
        DataSerializer.SetData(DataKeys.NotificationLaunchCount.ToString(), DataSerializer.GetData<int>(DataKeys.NotificationLaunchCount.ToString()) + 1);
    }

    void Awake()
    {
        if (!File.Exists(Properties.ShareImageFilePath))
        {
            StartCoroutine(downloadShareImage());
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            DataSerializer.Apply(null);
        }
    }

    void OnApplicationQuit()
    {
        DataSerializer.Apply(null);
    }

    /// <summary>
    /// Unpacks the bundled stage data in three steps: Base64 decode, then decrypt, then gunzip. It
    /// writes the result to the serializer's file for StageDataDict. It returns early when that
    /// data already exists, so this work happens only on first run.
    /// </summary>
    private static void loadResourceData()
    {

        if (DataSerializer.ExistsData(DataKeys.StageDataDict.ToString()))
        {
            return;
        }

        TextAsset stageDataResource = Resources.Load<TextAsset>("Data/UnblockStageData");

        byte[] encryptedBytes = System.Convert.FromBase64String(stageDataResource.text);

        byte[] compressedBytes = CryptoUtil.Decrypt(encryptedBytes, "YOUR_STAGE_DATA_KEY", "YOUR_STAGE_DATA_IV");

        byte[] uncompressedBytes = GZipUtilPlugin.Uncompress(compressedBytes);

        string path = DataSerializer.GetFilePath(DataKeys.StageDataDict.ToString());
        File.WriteAllBytes(path, uncompressedBytes);
    }

    /// <summary>
    /// Downloads the image and saves it as a re-encoded PNG. Because Awake only starts this when
    /// the file is missing, it runs at each start until one download succeeds; a failed download
    /// saves nothing.
    /// </summary>
    IEnumerator downloadShareImage()
    {
        WWW www = new WWW("https://cdn.example/unblock/share.png");
        yield return www;

        if (www.error == null)
        {
            Texture2D tex = www.texture;
            File.WriteAllBytes(Properties.ShareImageFilePath, tex.EncodeToPNG());
        }
        www.Dispose();
    }
}
