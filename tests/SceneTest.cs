using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A test's own scene, as the start builds it, with a fresh data folder and the log captured.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Logs = new List<string>();
    protected GameScene Scene;

    protected GameScene StartScene(Action<GameScene> beforeWake = null, string assetType = "Resource")
    {
        Scene = new GameScene(DataDir, null, assetType);
        Engine.LogSink = Logs.Add;
        beforeWake?.Invoke(Scene);
        Scene.Start();
        return Scene;
    }

    protected List<string> Replies => Scene.Replies;

    /// <summary>Runs lines as the app sends them to the start.</summary>
    protected void Send(params string[] lines)
    {
        foreach (string line in lines) Scene.Execute(line);
    }

    protected void Wait(float seconds) => Engine.Run(seconds);

    /// <summary>A topic whose icon is a small PNG in the test's folder (width 2, height the topic's number), or a file that is not there.</summary>
    protected string Topic(string id, bool iconExists = true, bool isNew = false)
    {
        string icon = Path.Combine(DataDir, "source", id + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(icon));
        if (iconExists) File.WriteAllBytes(icon, new Texture2D(2, 1 + id.Sum(c => c) % 50).EncodeToPNG());
        return $"{{\"title\":\"Title {id}\",\"id\":\"{id}\",\"category\":\"Cat\",\"uri\":\"file://{icon}\",\"newTopic\":{(isNew ? "true" : "false")}}}";
    }

    protected static string List(params string[] topics) => "{\"topics\":[" + string.Join(",", topics) + "]}";

    protected string Icon(string id) => Path.Combine(DataDir, "icons", id);

    protected void LoadTopics(params string[] topics)
    {
        Send("NativeBridge SendJsonToUnity " + List(topics));
        Wait(0.5f);
    }

    /// <summary>The replies that came after the given count.</summary>
    protected List<string> RepliesSince(int count) => Replies.Skip(count).ToList();

    public void Dispose()
    {
        Engine.LogSink = Console.Error.WriteLine;
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
