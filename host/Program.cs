using System;

/// <summary>
/// The start: builds the scene with DATA_DIR (default ./data) as the device's files folder and cutscenes
/// from Resource (default) or AssetBundle (DATA_DIR/cutscenes), then plays the app's side: reads commands
/// from stdin a line at a time and prints every reply on stdout.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var scene = new GameScene(args.Length > 0 ? args[0] : "./data", Console.WriteLine, args.Length > 1 ? args[1] : "Resource");
        scene.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { scene.Execute(line); }
            catch (Exception e) when (e is FormatException || e is ArgumentException) { Console.Error.WriteLine("Cannot read line '" + line + "': " + e.Message); }
            catch (IndexOutOfRangeException) { Console.Error.WriteLine("Cannot read line '" + line + "': a value is missing"); }
        }
    }
}
