// Stand-in for UnityMessageManager, the Unity side of the React Native bridge (react-native-unity-view;
// not published with the npm package): made on a GameObject of that name at first use; the app's
// messages reach the OnMessage handlers through onMessage, and SendMessageToRN hands the scripts'
// replies to the app side (the host prints them, a test reads them).
using System;
using UnityEngine;

public class UnityMessageManager : MonoBehaviour
{
    public delegate void MessageDelegate(string message);

    /// <summary>The app side: receives every text the scripts send to React Native.</summary>
    public static event Action<string> ToApp;

    static UnityMessageManager instance;

    public static UnityMessageManager Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("UnityMessageManager").AddComponent<UnityMessageManager>();
            return instance;
        }
    }

    public event MessageDelegate OnMessage;

    public void SendMessageToRN(string message) => ToApp?.Invoke(message);

    /// <summary>Delivers a message from the app to the OnMessage handlers; one that throws ends the delivery and is logged.</summary>
    public void onMessage(string message)
    {
        try { OnMessage?.Invoke(message); }
        catch (Exception e) { Debug.LogError(e.ToString()); }
    }
}
