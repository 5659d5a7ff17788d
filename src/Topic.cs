/*
 * Serializable data record for a topic. Public fields carry the serialized values, and read-only
 * properties, set once in the constructor, expose them. The texture is excluded from serialization
 * and starts null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Topic
{
    public string title;
    public string id;
    public string category;
    public string uri;
    [NonSerialized] public Texture2D texture;
    public bool newTopic;
    
    public Topic(string title, string id, string category, string uri, bool newTopic)
    {
        Title = title;
        Id = id;
        Category = category;
        Uri = uri;
        NewTopic = newTopic;
    }

    public string Title
    {
        get => title;
        private set => title = value;
    }

    public string Id
    {
        get => id;
        private set => id = value;
    }

    public string Category
    {
        get => category;
        private set => category = value;
    }

    public string Uri
    {
        get => uri;
        private set => uri = value;
    }

    public Texture2D Texture
    {
        get => texture;
        private set => texture = value;
    }

    public bool NewTopic
    {
        get => newTopic;
        private set => newTopic = value;
    }
}

/// <summary>
/// Wraps the topics in a serializable class so a whole list can be serialized as one object's
/// field.
/// </summary>
[Serializable]
public class TopicList
{
    public List<Topic> topics;
}
