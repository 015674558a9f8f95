// Stand-in for the Unity player: takes the data folder (Application.dataPath), builds the start scene
// (StartScene) and runs the frame loop until Application.Quit. Lines typed on stdin stand in for keys and
// touches (TypedInput); the kiosk's Debug output goes to stdout.
//   mono UnityPlayer.exe DATA_FOLDER
using System.IO;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                System.Console.Error.WriteLine("usage: UnityPlayer.exe DATA_FOLDER (a folder holding Json/Device*.json)");
                return 2;
            }
            StartScene.UseDataFolder(args[0]);
            Application.targetFrameRate = 30;
            StartScene.Build();

            new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null)
                {
                    TypedInput.Enqueue(line);
                }
            }) { IsBackground = true }.Start();

            PlayerLoop.Run();
            return 0;
        }
    }
}
