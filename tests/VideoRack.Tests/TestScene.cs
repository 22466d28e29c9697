using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public StringWriter Log { get; } = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public TestScene(string folder = null)
        {
            Engine.Reset();
            Folder = folder ?? Directory.CreateTempSubdirectory("rack").FullName;
            Directory.SetCurrentDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
            // .NET gives $HOME/Documents as the documents folder only when it exists.
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Engine.TextChanged = (text, value) => Texts.Add(value);
            Console.SetOut(TextWriter.Synchronized(Log));
        }

        public TestScene Start(float seconds = 0.3f)
        {
            Rack = MainScene.Build();
            Engine.Run(seconds);
            return this;
        }

        /// <summary>
        /// Console commands, as typed at the start, each followed by a few frames.
        /// </summary>
        public TestScene Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                RackConsole.Execute(command);
                Engine.Run(0.1f);
            }
            return this;
        }

        /// <summary>
        /// The text shown by the widget at that path.
        /// </summary>
        public static string Text(string path)
        {
            return RackConsole.Find(path, true).GetComponent<TMPro.TMP_Text>().text;
        }

        /// <summary>
        /// The settings file that the rack wrote under the scene's folder.
        /// </summary>
        public string SettingsFile => Directory.GetFiles(Folder, Rack.InitFilename, SearchOption.AllDirectories).Single();

        public void Dispose()
        {
            Engine.Reset();
            Engine.TextChanged = null;
            Console.SetOut(_console);
        }
    }
}
