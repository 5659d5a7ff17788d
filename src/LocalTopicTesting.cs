/*
 * Test hooks, run from the component's context menu, that feed topic JSON into NativeBridge and
 * TopicsManager. TestJsonTopics builds a fixed sample list, and Test4NewTopics draws four topics
 * from the list TopicsManager already holds. Both return JsonUtility text, which the menu actions
 * pass to the bridge's SetNextTopics variants or to AddNewTopics. The other actions call
 * TopicsManager's load, read and storage-check methods with its testlistname. The four-topic draws
 * need topicsManager._topicsList to be filled first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalTopicTesting : MonoBehaviour
{
    public TopicsManager topicsManager;
    public NativeBridge nativebridge;
    /// <summary>
    /// Raw JSON text set in the inspector and sent unchanged by CreateLocalTopicList.
    /// </summary>
    public string allTopics;
    TopicList _newTopicList;
    string TestJsonTopics()
    {
        _newTopicList = new TopicList();
        _newTopicList.topics = new List<Topic>();
        // Integer arguments select the int overload, so t is a whole number from 0 to 9. The first
        // ordering is taken for 6 to 9, four times in ten.
        float t = UnityEngine.Random.Range(0, 10);
        if (t > 5)
        {
            // Five passes of nine topics give 45 entries, with each topic appearing five times.
            for (int i = 0; i < 5; i++)
            {
                Topic top1 = new Topic("Riechen", "28931596-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Riechen.png", false);
                _newTopicList.topics.Add(top1);
                Topic top2 = new Topic("Salz", "b811c8ce-f950-4281-917f-431898c90150", "Kunst und Basteln", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Salz.png", false);
                _newTopicList.topics.Add(top2);
                Topic top3 = new Topic("Schokolade", "6333ca6d-12d6-4b07-88e0-b31cc4295309", "Essen", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Schokolade.png", false);
                _newTopicList.topics.Add(top3);
                Topic top4 = new Topic("Zucker", "87af926b-38f9-45d7-a873-5cdc7cfc1f28", "Kunst und Basteln", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Zucker.png", false);
                _newTopicList.topics.Add(top4);
                Topic top5 = new Topic("Katzen", "3423454-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Katzen.png", false);
                _newTopicList.topics.Add(top5);

                Topic top6 = new Topic("Flugzeuge", "65465463-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Flugzeuge.png", false);
                _newTopicList.topics.Add(top6);
                Topic top7 = new Topic("Achterbahnen", "453452123-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Achterbahnen.png", false);
                _newTopicList.topics.Add(top7);
                Topic top8 = new Topic("Pferde", "656463342-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Pferde.png", false);
                _newTopicList.topics.Add(top8);
                Topic top9 = new Topic("Hunde", "453523454-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Hunde.png", false);
                _newTopicList.topics.Add(top9);
            }
        }
        else
        {
            // The same nine topics in a different order, with one topic filed under a different
            // category.
            for (int i = 0; i < 5; i++)
            {
                Topic top1 = new Topic("Riechen", "28931596-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Riechen.png", false);
                _newTopicList.topics.Add(top1);
                Topic top2 = new Topic("Zucker", "87af926b-38f9-45d7-a873-5cdc7cfc1f28", "Kunst und Basteln", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Zucker.png", false);
                _newTopicList.topics.Add(top2);
                Topic top3 = new Topic("Salz", "b811c8ce-f950-4281-917f-431898c90150", "Geschichte", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Salz.png", false);
                _newTopicList.topics.Add(top3);
                Topic top4 = new Topic("Schokolade", "6333ca6d-12d6-4b07-88e0-b31cc4295309", "Essen", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Schokolade.png", false);
                _newTopicList.topics.Add(top4);
                Topic top5 = new Topic("Katzen", "3423454-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Katzen.png", false);
                _newTopicList.topics.Add(top5);
                Topic top6 = new Topic("Flugzeuge", "65465463-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Flugzeuge.png", false);
                _newTopicList.topics.Add(top6);
                Topic top7 = new Topic("Achterbahnen", "453452123-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Achterbahnen.png", false);
                _newTopicList.topics.Add(top7);
                Topic top8 = new Topic("Pferde", "656463342-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Pferde.png", false);
                _newTopicList.topics.Add(top8);
                Topic top9 = new Topic("Hunde", "453523454-a677-47f1-ae77-2bf5e05df1f2", "Gebäude", "https://content-host.example/Topics_clearcuts/Topic_Geschichte_Hunde.png", false);
                _newTopicList.topics.Add(top9);
            }
        }
        // Serializes the TopicList wrapper, since JsonUtility cannot serialize a bare list at the
        // top level.
        string json = JsonUtility.ToJson(_newTopicList);
        return json;
    }

    string Test4NewTopics()
    {
        
        TopicList _tmpTopicList = new TopicList();
        _tmpTopicList.topics = new List<Topic>();
        for (int i = 0; i < 4; i++)
        {
            // Picks are made with replacement, so the four may repeat. An empty manager list gives
            // index 0, and the indexer then throws ArgumentOutOfRangeException.
            int rnd = UnityEngine.Random.Range(0, topicsManager._topicsList.topics.Count);
            _tmpTopicList.topics.Add(topicsManager._topicsList.topics[rnd]);
            Debug.Log(topicsManager._topicsList.topics[rnd].title);
        }

        string json = JsonUtility.ToJson(_tmpTopicList);
        return json;
        
    }

    [ContextMenu("SendJson")]
    public void CreateLocalTopicList()
    {
        // Passes allTopics unchanged to the bridge's SendJsonToUnity entry point.
        nativebridge.SendJsonToUnity(allTopics);
    }

    [ContextMenu("LoadAllTopicsfrom")]
    public void TestList()
    {
        // Loads the manager's list named by testlistname; GetStoredList and TestloadfromStorage
        // read and check the same name.
        topicsManager.LoadAllTopicsFromJson(topicsManager.testlistname);
    }

    

    [ContextMenu("GetStoredList")]
    public void GetStoredList()
    {
        Debug.Log(topicsManager.GetTopicList(topicsManager.testlistname));
    }

    [ContextMenu("LoadNew")]
    public void LoadNewTopics()
    {
        StartCoroutine(Delay());
    }
    IEnumerator Delay()
    {
        string json = Test4NewTopics();
        // This call runs in the coroutine's first step, before the one-frame yield, so the JSON
        // reaches the bridge in the same frame as the menu action.
        nativebridge.SetNextTopicsTube(json);
        yield return null;
    }

    [ContextMenu("ShuffleTopics")]
    public void SwitchTextureTest()
    {
        string json = Test4NewTopics();
        // Same four-topic draw as LoadNewTopics, sent to the shuffle setter instead of the tube
        // one.
        nativebridge.SetNextTopicsShuffle(json);
    }

    [ContextMenu("SetTopics")]
    public void SwitchTextureTestClean()
    {
        string json = Test4NewTopics();
        // Same draw, sent to the video setter.
        nativebridge.SetNextTopicsVideo(json);
    }

    [ContextMenu("Test Additional Topics")]
    void TestAdditionalTopics()
    {
        string test_json = Test4NewTopics();
        // Sends the draw to TopicsManager.AddNewTopics instead of a bridge setter.
        topicsManager.AddNewTopics(test_json);
    }
    [ContextMenu("Load stored Topiclist")]
    void TestloadfromStorage()
    {
        topicsManager.CheckLocalTopiclist(topicsManager.testlistname);
    }
}
