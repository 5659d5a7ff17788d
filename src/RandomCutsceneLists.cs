/*
 * Loads a named list of cutscene names from an XML text asset in Resources and returns random
 * entries from it. LoadXMLList parses only when a different list is requested; asking again for
 * currentlyLoaded just returns the cached count. GetRandomCutscene works on whatever list is
 * currently loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomCutsceneLists : MonoBehaviour
{
    public string currentlyLoaded;
    public RandomList randomList = new RandomList();
    private string xmlPath = "Topics/RandomList";
    public string listname = "AutomaticRandomTopic";

    [Serializable]
    public class RandomList
    {
        public List<string> cutscene;
    }

    /// <summary>
    /// Returns the entry count of the matching list, or -1 when no top-level element matches. After
    /// a failed lookup the list is empty and currentlyLoaded is null.
    /// </summary>
    public int LoadXMLList(string listname)
    {
        if (Application.isEditor)
        {
            Debug.Log("listname to load " + listname);
        }

        if (!string.Equals(currentlyLoaded, listname))
        {
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            TextAsset txt = Resources.Load(xmlPath) as TextAsset;
            xmlDocument.LoadXml(txt.text);
            // Clearing before the search means a failed lookup leaves no entries from the previous
            // list behind.
            randomList.cutscene.Clear();
            currentlyLoaded = null;

            foreach (System.Xml.XmlNode node in xmlDocument.DocumentElement)
            {
                // Only the first attribute of each element is compared with the requested name,
                // whatever that attribute is called.
                System.Xml.XmlNode nameAtt = node.Attributes[0];
                string nameAttValue = nameAtt.InnerText;

                Debug.Log(nameAttValue);

                if (string.Equals(nameAttValue, listname))
                {
                    foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                    {
                        randomList.cutscene.Add(childNode.InnerText);
                    }
                    if (Application.isEditor)
                    {
                        Debug.Log("Element found");
                    }
                    currentlyLoaded = listname;
                    return randomList.cutscene.Count;
                }
            }
        }
        else if (string.Equals(currentlyLoaded, listname))
        {
            return randomList.cutscene.Count;
        }
        return -1;
    }

    public string GetRandomCutscene()
    {
        // The generator is reseeded from the millisecond part of the clock, so two calls in the
        // same millisecond return the same entry.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        // The integer Range excludes its upper bound, giving 0 to Count-1. An empty list yields 0,
        // and the indexer then throws.
        int randomCutscene = UnityEngine.Random.Range(0, randomList.cutscene.Count);
        return randomList.cutscene[randomCutscene];
    }



}
