/*
 * A singleton for files under the app's internal storage directory. When it wakes it resolves that
 * directory through Android JNI (getFilesDir, then getAbsolutePath) into path. It offers
 * byte-array save and load, existence checks, deletion, and JSON topic lists kept under path plus
 * topicListFolder. Image save and load report failure through their return values, 1 and null. The
 * topic-list methods do not catch exceptions.
 */
using System;
using UnityEngine;
using System.IO;

public class DataHandling : MonoBehaviour
{
    public static DataHandling instance = null;
    public string path;
    public string topicListFolder = "/topiclists/";
    void Start()
    {

    }

    void Awake()
    {

        // A duplicate queues its own object for destruction but still runs GetDevicePath below.
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);
        path = GetDevicePath();
    }


    void Update()
    {

    }

    public int saveImage(string path, byte[] imageBytes)
    {
        //Create Directory if it does not exist
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        try
        {
            File.WriteAllBytes(path, imageBytes);
            if (UnityEngine.Application.isEditor) Debug.Log("Saved Data to: " + path.Replace("/", "\\"));
            return 0;
        }
        catch (Exception e)
        {
            if (UnityEngine.Application.isEditor)
            {
                Debug.LogWarning("Failed To Save Data to: " + path.Replace("/", "\\"));
                Debug.LogWarning("Error: " + e.Message);
            }
            return 1;
        }
    }


    public string DeleteFilesAtPath(string path)
    {
        // A file at path is deleted, else path as a directory, recursively.
        if (File.Exists(path) || Directory.Exists(path))
        {
            DirectoryInfo di = new DirectoryInfo(path);
            try
            {
                // A file is removed directly. Otherwise the directory and everything under it are
                // deleted recursively.
                if (File.Exists(path)) File.Delete(path);
                else di.Delete(true);
                if (UnityEngine.Application.isEditor) Debug.Log("Files deleted at path: " + path.Replace("/", "\\"));
                return "Files deleted at path: " + path.Replace("/", "\\");
            }
            catch (Exception e)
            {
                if (UnityEngine.Application.isEditor)
                {
                    Debug.LogWarning("Failed To Delete Data at: " + path.Replace("/", "\\"));
                    Debug.LogWarning("Error: " + e.Message);
                }
                return "Failed To Delete Data at: " + path.Replace("/", "\\");
            }
        }
        // The path is joined to the message with no separator.
        return "File at path not found"+path;
    }

    public byte[] loadImage(string path)
    {
        byte[] imageBytes = null;
        // Returns null when the directory or file is missing or the read fails.
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            if (UnityEngine.Application.isEditor) Debug.LogWarning("Directory does not exist");
            return null;
        }

        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            imageBytes = File.ReadAllBytes(path);
        }
        catch (Exception e)
        {
            if (UnityEngine.Application.isEditor)
            {
                Debug.LogWarning("Failed To Load Data from: " + path.Replace("/", "\\"));
                Debug.LogWarning("Error: " + e.Message);
            }
        }
        return imageBytes;
    }

    public bool DoesFileExist(string path)
    {
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            if (UnityEngine.Application.isEditor) Debug.LogWarning("Directory does not exist");
            return false;
        }

        if (!File.Exists(path))
        {
            return false;
        }

        return true;
    }

    public string GetDevicePath()
    {
        // Built from the application identifier, and used only when getAbsolutePath returns null.
        string fallbackPath = "/data/data/" + Application.identifier + "/files";
        try
        {
            // These JNI calls work only on Android. Elsewhere the exception is logged and path
            // keeps whatever value it held before.
            IntPtr contextClass = AndroidJNI.FindClass("android/content/ContextWrapper");
            IntPtr method_getFilesDir = AndroidJNIHelper.GetMethodID(contextClass, "getFilesDir", "()Ljava/io/File;");

            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {

                    // getFilesDir() only accepts 0 arguments
                    IntPtr file = AndroidJNI.CallObjectMethod(obj_Activity.GetRawObject(), method_getFilesDir, new jvalue[0]);
                    IntPtr fileClass = AndroidJNI.FindClass("java/io/File");
                    IntPtr method_getAbsolutePath = AndroidJNIHelper.GetMethodID(fileClass, "getAbsolutePath",
                                                                                 "()Ljava/lang/String;");

                    // Writes the field directly, so this method both sets path and returns it.
                    path = AndroidJNI.CallStringMethod(file, method_getAbsolutePath, new jvalue[0]);
                    if (path != null)
                    {
                        Debug.Log("Got internal path: " + path);
                    }
                    else
                    {
                        Debug.Log("Using fallback path");
                        path = fallbackPath;
                    }

                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

        return path;

    }

    #region TopicListHandling

    public string LoadTopicList(string listname)
    {
        // For example, path ".../files" and listname "topics" give
        // ".../files/topiclists/topics.json".
        string filepath = path + topicListFolder + listname + ".json";
        Debug.Log("Load file from " + filepath);
        if (File.Exists(filepath))
        {
            string data = File.ReadAllText(filepath);
            return data;
        }
        // The string "nolist" is returned when no such file exists.
        return "nolist";
    }

    public void SaveTopicList(string data, string listname)
    {

        // The trailing slash makes GetDirectoryName return the topiclists folder itself, for
        // example ".../files/topiclists".
        if (!Directory.Exists(Path.GetDirectoryName(path + topicListFolder)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path + topicListFolder));
            Debug.Log("Created path " + Path.GetDirectoryName(path + topicListFolder));
        }
        string filepath = path + topicListFolder + listname + ".json";


        // An existing list with the same name is overwritten, and write errors propagate to the
        // caller.
        File.WriteAllText(filepath, data);

        if (UnityEngine.Application.isEditor) Debug.Log("Topiclist " + listname + " saved");
    }


    #endregion
}
