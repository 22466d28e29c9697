using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;

namespace VideoRack.Tests
{
    /// <summary>
    /// The main scene as the start builds it, in a temp folder that is also HOME; each text shown
    /// on screen is recorded.
    /// </summary>
    public sealed class TestScene : IDisposable
    {
        public string Folder { get; }
        public VideoRackUI Rack { get; private set; }
        public List<string> Texts { get; } = new List<string>();

        public TestScene(string folder = null)
        {
            Engine.Reset();
            Folder = folder ?? Directory.CreateTempSubdirectory("rack").FullName;
            Directory.SetCurrentDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
            Engine.TextChanged = (text, value) => Texts.Add(value);
        }

        public TestScene Start(float seconds = 0.3f)
        {
            Rack = MainScene.Build();
            Engine.Run(seconds);
            return this;
        }

        public string SettingsFile => Path.Combine(Folder, "C:\\ProgramData\\TALTETIX\\Vestal", "VestalSettings.xml");

        public void Dispose()
        {
            Engine.Reset();
            Engine.TextChanged = null;
        }
    }
}
