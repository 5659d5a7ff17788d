/*
 * Checks how the topic list and its icons are loaded, stored, reloaded and deleted through
 * NativeBridge commands, with all data kept under the test's folder. Icons are expected under
 * icons/<id> and saved lists under topiclists/<name>.json. Loading copies each topic's icon from
 * its file or HTTP uri, with retries for a failing one, and ends with a finished or failed reply.
 * Several tests save a list, change the list in memory, then check what the stored file or the
 * next reply holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

public class TopicListTests : SceneTest
{
    string StoredList(string name) => Path.Combine(DataDir, "topiclists", name + ".json");

    [Fact]
    public void SendJsonToUnityLoadsTopicsAndStoresTheirIconsFromFileAndHttp()
    {
        using var server = new HttpListener();
        // A listener on port 0 gets a free loopback port from the system; it is stopped so the
        // HTTP server can bind that port.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        byte[] png = new Texture2D(4, 4).EncodeToPNG();
        // The background thread answers exactly one request with the PNG bytes, which is all this
        // test needs, and being a background thread it cannot keep the test process alive.
        new Thread(() =>
        {
            HttpListenerContext context = server.GetContext();
            context.Response.OutputStream.Write(png);
            context.Response.Close();
        }) { IsBackground = true }.Start();
        StartScene();
        // This topic has no newTopic field, unlike those built by Topic.
        string web = $"{{\"title\":\"Web\",\"id\":\"web\",\"category\":\"Cat\",\"uri\":\"http://127.0.0.1:{port}/web.png\"}}";

        LoadTopics(Topic("t1"), web);

        // The topics keep the order in which they were sent.
        Assert.Equal(new[] { "t1", "web" }, Scene.Topics._topicsList.topics.Select(t => t.id));
        Assert.True(File.Exists(Icon("t1")));
        // The icon fetched over HTTP is stored with exactly the bytes the server sent.
        Assert.Equal(png, File.ReadAllBytes(Icon("web")));
        Assert.Equal("Downloading Textures finished", Replies.Last());
    }

    [Fact]
    public void TheSameJsonAsAMessageLoadsTheTopics()
    {
        StartScene();
        Send("message " + List(Topic("t1"), Topic("t2")));
        Wait(0.5f);

        Assert.Equal(2, Scene.Topics._topicsList.topics.Count);
        Assert.True(File.Exists(Icon("t2")));
        Assert.Contains("Downloading Textures finished", Replies);
        // The JSON sent as a message is expected to be taken as a topic list and not looked up as
        // a cutscene.
        Assert.DoesNotContain("Cutscene not found", Replies);
    }

    [Fact]
    public void SaveSendTopicsStoresTheListAsJsonUtilityWritesIt()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("t2"));

        // Saving replies at once, and the stored file is exactly JsonUtility's text for the list
        // in memory.
        Send("NativeBridge SaveSendTopics mine");

        Assert.Equal("Topiclist mine saved. Number of topics: 2", Replies.Last());
        Assert.Equal(JsonUtility.ToJson(Scene.Topics._topicsList), File.ReadAllText(StoredList("mine")));
        Assert.Contains("\"id\":\"t2\"", File.ReadAllText(StoredList("mine")));
    }

    [Fact]
    public void CheckLocalTopicListLoadsAStoredList()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("t2"));
        Send("NativeBridge SaveSendTopics mine");
        // Loading t3 replaces the list in memory, so the stored list can only come back from the
        // file.
        LoadTopics(Topic("t3"));

        Send("NativeBridge CheckLocalTopicList mine");

        Assert.Equal("Local topiclist mine found. Initalize topiclist from local list", Replies.Last());
        Assert.Equal(new[] { "t1", "t2" }, Scene.Topics._topicsList.topics.Select(t => t.id));
    }

    [Fact]
    public void GetTopicListRepliesWithTheStoredJson()
    {
        StartScene();
        LoadTopics(Topic("t1"));
        Send("NativeBridge SaveSendTopics mine");

        Send("NativeBridge GetTopicList mine");

        // The reply is the stored file's text, unchanged.
        Assert.Equal(File.ReadAllText(StoredList("mine")), Replies.Last());
    }

    [Fact]
    public void AddNewTopicsAppendsThemFlaggedNewSavesTheListAndFetchesTheirIcons()
    {
        StartScene();
        LoadTopics(Topic("t1"));
        Send("NativeBridge SaveSendTopics mine");
        int before = Replies.Count;

        Send("NativeBridge AddNewTopics " + List(Topic("t9")));
        Wait(0.5f);

        // The two replies come in this order, the icon fetch before the list is saved.
        Assert.Equal(new[] { "Download additional topic icons", "Added new topics to topiclist" }, RepliesSince(before).Take(2));
        // The appended topic is flagged new while t1 keeps false.
        Assert.Equal(new[] { false, true }, Scene.Topics._topicsList.topics.Select(t => t.newTopic));
        Assert.Contains("\"id\":\"t9\",\"category\":\"Cat\",\"uri\":\"file://", File.ReadAllText(StoredList("mine")));
        Assert.Contains("\"newTopic\":true", File.ReadAllText(StoredList("mine")));
        Assert.True(File.Exists(Icon("t9")));

        // A list load and an addition are sent back to back, before the first download finishes;
        // the test expects the load still to end with the finished reply and t3's icon to be
        // stored.
        Send("NativeBridge SendJsonToUnity " + List(Topic("t1"), Topic("t2"), Topic("t3")), "NativeBridge AddNewTopics " + List(Topic("t8")));
        Wait(0.5f);
        Assert.Equal("Downloading Textures finished", Replies.Last());
        Assert.True(File.Exists(Icon("t3")));
    }

    [Fact]
    public void DeleteLocalListRemovesTheStoredList()
    {
        StartScene();
        LoadTopics(Topic("t1"));
        Send("NativeBridge SaveSendTopics mine", "NativeBridge SaveSendTopics other");

        Send("NativeBridge DeleteLocalList mine");

        // The expected text has no space between "topiclist" and the name.
        Assert.Equal("Local topiclistmine deleted", Replies.Last());
        Assert.False(File.Exists(StoredList("mine")));
        Assert.True(File.Exists(StoredList("other")));
    }

    [Fact]
    public void DeleteAllLocalListsRemovesTheFolder()
    {
        StartScene();
        LoadTopics(Topic("t1"));
        Send("NativeBridge SaveSendTopics mine");

        Send("NativeBridge DeleteAllLocalLists");

        Assert.Equal("All local lists deleted", Replies.Last());
        Assert.False(Directory.Exists(Path.Combine(DataDir, "topiclists")));
    }

    [Fact]
    public void DeleteAllIconsRemovesTheIconsFolder()
    {
        StartScene();
        LoadTopics(Topic("t1"));

        Send("NativeBridge DeleteAllIcons");

        Assert.StartsWith("Files deleted at path: ", Replies.Last());
        Assert.False(Directory.Exists(Path.Combine(DataDir, "icons")));
    }

    [Fact]
    public void ReloadAllTexturesFetchesTheIconsAgain()
    {
        StartScene();
        // Reloading before any list is loaded must not stop the next load from finishing.
        Send("NativeBridge ReloadAllTextures");
        LoadTopics(Topic("t1"));
        Assert.Equal("Downloading Textures finished", Replies.Last());
        // Overwriting the stored icon shows whether the reload really fetches it again.
        File.WriteAllText(Icon("t1"), "stale");

        Send("NativeBridge ReloadAllTextures");
        Wait(0.5f);

        // The reload notice comes second to last, just before the finished reply.
        Assert.Equal("Reload initiated.", Replies[Replies.Count - 2]);
        Assert.Equal("Downloading Textures finished", Replies.Last());
        Assert.NotEqual("stale", File.ReadAllText(Icon("t1")));
    }

    [Fact]
    public void AddNewTopicsWithoutJsonRepliesThatItCouldNotBeHandled()
    {
        StartScene();
        LoadTopics(Topic("t1"));

        Send("NativeBridge AddNewTopics");

        Assert.Equal("Json couldn't be handled", Replies.Last());
        // The list still holds only t1, and a later load still works.
        Assert.Single(Scene.Topics._topicsList.topics);
        LoadTopics(Topic("t2"));
        Assert.True(File.Exists(Icon("t2")));
    }

    [Fact]
    public void AFailingIconIsRetriedThreeTimesThenGivenUpWhileTheOthersAreStored()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("gone", iconExists: false));
        Wait(1f);

        // The missing icon is reported four times, once for the first try and once for each of the
        // three retries.
        Assert.Equal(4, Replies.Count(r => r == "Issues downloading: gone from file://" + Path.Combine(DataDir, "source", "gone.png")));
        Assert.Equal(3, Replies.Count(r => r == "Trying to Download textures again"));
        Assert.Equal("Downloading Textures failed", Replies.Last());
        Assert.DoesNotContain("Downloading Textures finished", Replies);
        // The retry counter is back at 0 after giving up, while t1's icon is still stored.
        Assert.Equal(0, Scene.Topics.reloadAttempt);
        Assert.True(File.Exists(Icon("t1")));
        Assert.False(File.Exists(Icon("gone")));
    }

    [Fact]
    public void UnknownListsAreReportedAndAFailedSaveReachesTheApp()
    {
        StartScene();
        Send("NativeBridge CheckLocalTopicList nothing", "NativeBridge GetTopicList nothing", "NativeBridge TopicSelected t1");
        // RepliesSince(1) skips the UnitySceneLoaded reply sent when the scene starts.
        Assert.Equal(new[] { "No local topiclist found", "Topiclist with id nothing does not exist.", "t1 topic not found" }, RepliesSince(1));

        // Pointing the data path at an ordinary file makes storing the list fail; the data folder
        // is created first so that the file can be written.
        DataHandling.instance.path = Path.Combine(DataDir, "file");
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(DataHandling.instance.path, "not a folder");
        Send("NativeBridge SaveSendTopics mine");

        // The exception's text is passed to the app as a reply, followed by the not-stored notice.
        Assert.StartsWith("System.IO.", Replies[Replies.Count - 2]);
        Assert.Equal("Topiclist not stored", Replies.Last());
    }
}
