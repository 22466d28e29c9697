/*
 * Checks new, save, save as and open for whole projects by driving the rack UI with scene.Do and
 * reading the written project files back through XmlFileOperation. Dialog answers are queued with
 * Answer before the click that opens the dialog, and a null answer acts as a cancel. The last test
 * serializes every module before saving and again after reopening, and compares the two. Xml
 * removes the elements that a module sets for itself when it is rebuilt.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using XmlUtilities;

namespace VideoRack.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// Prefix of the strip container; each strip is addressed by its name below it, as in "New
        /// Hyperdeck/".
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";

        private static string Field(string path)
        {
            return RackConsole.Find(path, true).GetComponent<TMP_InputField>().text;
        }

        private static bool IsOn(string path)
        {
            return RackConsole.Find(path, true).GetComponent<Toggle>().isOn;
        }

        /// <summary>
        /// Deserializes name plus ProjectFileExtension from the folder, so Read(shows, "Show")
        /// reads Show.vvb inside Shows.
        /// </summary>
        private static ProjectData Read(string folder, string name)
        {
            return XmlFileOperation.Deserialize<ProjectData>(Path.Combine(folder, name + ProjectUI.ProjectFileExtension));
        }

        /// <summary>
        /// Queues a single-path answer, or null for a cancelled dialog, and returns the path so one
        /// call can both name a file and queue it.
        /// </summary>
        private static string Answer(string path)
        {
            Engine.DialogAnswers.Enqueue(path == null ? null : new[] { path });
            return path;
        }

        /// <summary>
        /// An empty New Project.vvb is placed in the default Documents folder before Start, and the
        /// new-project dialog proposes New Project - 1. Saving the current project asks for its own
        /// folder, which is answered with the scene folder. The new Show project has no modules and
        /// keeps the mixer mode switched off.
        /// </summary>
        [Fact]
        public void NewProjectSavesTheCurrentOneThenWritesAnEmptyProjectUnderAFreeName()
        {
            using TestScene scene = new TestScene();
            string documents = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(documents).FullName, "New Project.vvb"), "");
            scene.Start();
            string shows = Path.Combine(scene.Folder, "Shows");
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleNdi", "click Canvas/Button VideoRack Settings",
                "toggle Canvas/VideoRackSettings/_mixerModeToggle off", "click Canvas/Project/_buttonNewProject");
            Assert.Equal("New Project - 1", Field("Canvas/NewProject/_inputFieldProjectName"));

            Answer(shows);
            scene.Do("click Canvas/NewProject/_buttonBrowse", "type Canvas/NewProject/_inputFieldProjectName Show", "toggle Canvas/NewProject/_toggleSaveCurrentProject on");
            Answer(scene.Folder);
            scene.Do("click Canvas/NewProject/_buttonOk");
            Assert.Single(Read(scene.Folder, "New Project").ModulesData);
            ProjectData show = Read(shows, "Show");
            Assert.Empty(show.ModulesData);
            Assert.False(show.MixerSoftMode);
            Assert.Equal("Show", Field("Canvas/Project/_inputFieldProjectName"));
            Assert.Equal(0, RackConsole.Find("Canvas/Project/ModuleList/Modules View/Viewport/Modules", true).transform.childCount);

            // A second new project without saving the current one takes the next free name, Show -
            // 1, in the same folder. The settings file then records it as the last project.
            scene.Do("click Canvas/Project/_buttonNewProject", "toggle Canvas/NewProject/_toggleSaveCurrentProject off", "click Canvas/NewProject/_buttonOk");
            Assert.Empty(Read(shows, "Show - 1").ModulesData);
            VideoRackData settings = XmlFileOperation.Deserialize<VideoRackData>(scene.SettingsFile);
            Assert.Equal((shows, "Show - 1"), (settings.LastProjectPath, settings.LastProjectName));
        }

        /// <summary>
        /// The first save is cancelled, which gives "Project not saved" and writes no file. The
        /// second save writes New Project.vvb with level -12, VSync on, MaxSpeed off, mixer soft
        /// mode on and port 8080.
        /// </summary>
        [Fact]
        public void SaveAsksForAFolderTheFirstTimeAndWritesLevelsAndSyncFlags()
        {
            using TestScene scene = new TestScene().Start();
            string documents = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            scene.Do("slide Canvas/AudioMasterSlider -12", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_toggleVSync on");
            Answer(null);
            scene.Do("click Canvas/Project/_buttonSaveProject");
            Assert.Equal("Project not saved", scene.Texts.Last());
            Assert.Empty(Directory.GetFiles(documents));

            Answer(documents);
            scene.Do("click Canvas/Project/_buttonSaveProject");
            Assert.Contains("Project saved " + Path.Combine(documents, "New Project.vvb"), scene.Texts);
            ProjectData saved = Read(documents, "New Project");
            Assert.Equal((-12f, true, false, true, "8080"), (saved.MasterAudioLevel, saved.VSync, saved.MaxSpeed, saved.MixerSoftMode, saved.ProjectPort));

            // After a restart the fresh project is named again.
            using TestScene restart = new TestScene(scene.Folder).Start();
            // A second scene on the same folder starts a fresh project named New Project.
            Assert.Equal("New Project", Field("Canvas/Project/_inputFieldProjectName"));
        }

        /// <summary>
        /// Save As takes its name and port from the dialog. The copy in Copies gets port 9100 and a
        /// TCP listener opens on it. Later plain saves go to the new file, while the file in
        /// Documents keeps 8080.
        /// </summary>
        [Fact]
        public void SaveAsAfterNewWritesTheOpenProjectUnderTheNewNameAndKeepsIt()
        {
            using TestScene scene = new TestScene().Start();
            string documents = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            string copies = Path.Combine(scene.Folder, "Copies");
            scene.Do("click Canvas/Project/_buttonNewProject", "click Canvas/NewProject/_buttonOk", "click Canvas/Project/_buttonSaveProjectAs");
            Assert.Equal(("New Project - 1", "8080"), (Field("Canvas/SaveProjectAs/_inputFieldProjectName"), Field("Canvas/SaveProjectAs/_projectPort")));

            Answer(Directory.CreateDirectory(copies).FullName);
            scene.Do("click Canvas/SaveProjectAs/_buttonBrowse", "type Canvas/SaveProjectAs/_projectPort 9100", "type Canvas/SaveProjectAs/_inputFieldProjectName Show copy",
                "click Canvas/SaveProjectAs/_buttonOk");
            Assert.Equal("9100", Read(copies, "Show copy").ProjectPort);
            Assert.Contains(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), listener => listener.Port == 9100);
            Assert.Equal("Show copy", Field("Canvas/Project/_inputFieldProjectName"));
            scene.Do("click Canvas/Project/_buttonSaveProject");
            Assert.Equal("Project saved " + Path.Combine(copies, "Show copy.vvb"), scene.Texts.Last(text => text.StartsWith("Project")));
            Assert.Equal("8080", Read(documents, "New Project").ProjectPort);
        }

        [Fact]
        public void OpeningASavedProjectRebuildsEachModuleTypeWithItsData()
        {
            using TestScene scene = new TestScene().Start();
            // Adds one module of each of the eight types, so eight strips are expected after
            // reopening.
            foreach (string button in new[] { "MediaPlayerRenderHeads", "MediaPlayerVlc", "Bmd", "DirectShow", "Ndi", "Hyperdeck", "VideoRack", "Videohub" })
            {
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModule" + button);
            }
            // Queued before ffmpeg writes the file; the player's add button click consumes it
            // later.
            string clip = Answer(Path.Combine(scene.Folder, "a.mp4"));
            Process.Start("ffmpeg", "-v error -f lavfi -i testsrc=duration=3:size=320x240:rate=25 " + clip).WaitForExit();
            string file = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName, "New Project.vvb");
            scene.Do("click " + Strips + "New Mediaplayer/MediaPlayerRenderHeads/_buttonAdd", "type " + Strips + "New Hyperdeck/HyperdeckRemoteUI/_inputFieldFilename Take",
                "slide Canvas/AudioMasterSlider -12", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_toggleVSync on",
                "toggle Canvas/VideoRackSettings/_mixerModeToggle off");
            // Lets the modules run for two seconds before their state is saved.
            Engine.Run(2f);
            Answer(Path.GetDirectoryName(file));
            // The mixer, slider and MaxSpeed are changed after saving, so the load has to restore
            // the saved values.
            scene.Do("click Canvas/Project/_buttonSaveProject", "toggle Canvas/VideoRackSettings/_mixerModeToggle on", "slide Canvas/AudioMasterSlider 0",
                "toggle Canvas/VideoRackSettings/_toggleMaxSpeed on");
            // Each module's XML as saved, compared below with the reloaded modules.
            string[] saved = scene.Rack.ProjectUI.ProjectData.ModulesData.Select(Xml).ToArray();

            Answer(file);
            scene.Do("click Canvas/Project/_buttonLoadProject");
            Assert.False(IsOn("Canvas/VideoRackSettings/_mixerModeToggle"));
            Assert.True(IsOn("Canvas/MIXERS/HardwareMode"));
            Engine.Run(2.5f);
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            Assert.Contains("Project loaded " + file, scene.Texts);
            Assert.Equal(saved, project.ModulesData.Select(Xml));
            Assert.Single(project.ModulesData[0].MediaPlayer.PlayList);
            Assert.Equal(8, RackConsole.Find(Strips.TrimEnd('/'), true).transform.childCount);
            // Each rebuilt module's UI refers back to the same data object.
            Assert.All(project.ModulesData, module => Assert.Same(module, module.ModuleUI.ModuleData));
            Assert.Equal(-12f, RackConsole.Find("Canvas/MIXERS", true).GetComponent<AudioMixerUI>().masterSlider.value);
            Assert.True(IsOn("Canvas/VideoRackSettings/_toggleVSync"));

            // Opening the mp4 as a project fails with an error text, and the next save still goes
            // to the last loaded project file.
            Answer(clip);
            scene.Do("click Canvas/Project/_buttonLoadProject", "click Canvas/Project/_buttonSaveProject");
            Assert.Contains("Error while loading project " + clip, scene.Texts);
            Assert.Equal("Project saved " + file, scene.Texts.Last(text => text.StartsWith("Project")));
        }

        // Left out: what a module sets when it is built or connects (the player's clip, a row per
        // router output).
        private static string Xml(ModuleData module)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(ModuleData)).Serialize(writer, module);
            // Removes ClipPlaying together with the whitespace before it; (?s) lets the match span
            // lines, up to the last closing tag. Also removes PresetStoreEnable, whether it is
            // self-closing or has a closing tag.
            return Regex.Replace(writer.ToString(), "(?s)\\s*<ClipPlaying>.*</ClipPlaying>|<PresetStoreEnable.*?(/>|</PresetStoreEnable>)", "");
        }
    }
}
