using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calrinia.Tests
{
    /// <summary>
    /// Starts the host's scene in a fresh data folder, as `dotnet run --project host` does.
    /// </summary>
    public static class HostScene
    {
        public static string Start(string dataFolder = null)
        {
            Player.Reset();
            dataFolder ??= Path.Combine(Path.GetTempPath(), "calrinia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            Host.Scene.Build();
            Player.Load();
            Player.Frame();
            return dataFolder;
        }

        public static T Get<T>(string path) where T : Component => Host.Program.Find(path).GetComponent<T>();
    }
}
