/*
 * Checks each output a module can drive (NDI from a capture-card module, a DeckLink card, a
 * fullscreen display and the recorder) and how their settings survive a project save and reload.
 * AddCamera gives most tests a DirectShow module with a known picture size. Outputs are checked by
 * the texture they send: each keeps its own output RenderTexture, whose BlitSource is the module's
 * texture. File dialogs are answered from Engine.DialogAnswers: a folder for save and a file path
 * for load, each queued just before the click that opens the dialog.
 */
using System;
using System.IO;
using System.Linq;
using Klak.Ndi;
using Player;
using RenderHeads.Media.AVProDeckLink;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;
using static VideoRack.Tests.TestScene;

namespace VideoRack.Tests
{
    public class OutputTests
    {
        /// <summary>
        /// Strip prefix; Camera is the DirectShow module's strip under its default name.
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Camera = Strips + "New DirecShow/";

        /// <summary>
        /// A DirectShow module running its device's first mode, 640 x 480.
        /// </summary>
        private static ModuleData AddCamera(TestScene scene)
        {
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleDirectShow", "choose " + Camera + "DirectShowInputUI/_dropdownDevice 0");
            // Last() is the module just added, since new modules go to the end of the list.
            return scene.Rack.ProjectUI.ProjectData.ModulesData.Last();
        }

        [Fact]
        public void NdiOutputOfACaptureCardModuleIsReceivedByAnNdiInputAndTurnsOff()
        {
            using TestScene scene = new TestScene().Start();
            string output = Strips + "New BMD/NdiOutputUI/";
            string input = Strips + "New NDI/NdiInputUI/";
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleBmd", "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleNdi");
            Engine.Run(1.5f);
            ModuleData card = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            // The BMD input module's NDI sender sits on its DeckLink holder object.
            NdiSender sender = card.ModuleUI.GetComponentInChildren<BmdInputUI>()._deckLinkHolder.GetComponent<NdiSender>();
            // The published name is the output name plus the module's one-based number, here
            // module 1.
            Assert.Equal("VideoRack 1", sender.ndiName);
            Assert.Same(card.ModuleUI.Texture, ((RenderTexture)sender.sourceTexture).BlitSource);
            Assert.Equal("VideoRack 1\n1920x1080", Text(output + "_textOutputInfo"));

            scene.Do("click " + input + "_buttonInputSettingsNdiInput");
            // The NDI source dropdown lists the sources found at run time, so the index of
            // VideoRack 1 is looked up rather than fixed.
            int source = RackConsole.Find(input + "_dropdownSourceSelect", true).GetComponent<TMP_Dropdown>().options.FindIndex(option => option.text == "VideoRack 1");
            scene.Do("choose " + input + "_dropdownSourceSelect " + source);
            // Long enough for the input to find the stream, connect to it and read its size.
            Engine.Run(4.5f);
            Assert.Equal("VideoRack 1\nSize 1920 x 1080", Text(input + "_textInputInfos"));

            scene.Do("toggle " + output + "_toggleOutputEnable off");
            // After output is turned off, the source drops out of discovery within about a second.
            Engine.Run(1.1f);
            Assert.Equal("Off", Text(output + "_textOutputInfo"));
            Assert.DoesNotContain("VideoRack 1", NdiFinder.sourceNames);

            // A typed name is published the same before and after the project is opened again.
            Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
            // The save dialog takes a folder; the typed name CamA makes the sender publish CamA 1
            // at once.
            scene.Do("type " + output + "_inputFieldOutputName CamA", "click Canvas/Project/_buttonSaveProject");
            Assert.Equal("CamA 1", sender.ndiName);
            // The load dialog takes the saved file, which carries the default project name.
            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(scene.Folder, "New Project.vvb") });
            scene.Do("click Canvas/Project/_buttonLoadProject");
            // Reloading publishes the typed name again, found by NDI discovery within 5 s.
            Assert.True(Engine.RunUntil(() => NdiFinder.sourceNames.Contains("CamA 1"), 5f));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void DeckLinkOutputPlaysTheModulePictureInTheChosenModeAndCountsFrames()
        {
            using TestScene scene = new TestScene().Start();
            ModuleData camera = AddCamera(scene);
            // Mode index 2 of the dropdown sets 1080p25 on the card.
            scene.Do("choose " + Camera + "BmdOutputUI/_dropdownMode 2", "toggle " + Camera + "BmdOutputUI/_toggleOutputEnable on");
            Engine.Run(2.5f);

            BmdOutputUI bmd = camera.ModuleUI.GetComponentInChildren<BmdOutputUI>();
            DeckLinkOutput card = (DeckLinkOutput)SceneBuilder.Get(bmd, "_deckLinkOutput");
            Assert.Equal("1080p25", card.Device.CurrentOutputMode.ModeDescription);
            // The card's default texture is the output UI's own texture, filled from the module
            // picture.
            Assert.Same(SceneBuilder.Get(bmd, "_outputTexture"), card._defaultTexture);
            Assert.Same(camera.ModuleUI.Texture, ((RenderTexture)card._defaultTexture).BlitSource);
            // The info text shows the device, the mode, a nonzero frame rate and no dropped
            // frames.
            Assert.Matches(@"^DeckLink Stand-in \(1\)\n1920 x 1080 25p\nFps [1-9][0-9.]* - Dropped 0$", Text(Camera + "BmdOutputUI/_textOutputInfo"));

            scene.Do("toggle " + Camera + "BmdOutputUI/_toggleOutputEnable off");
            // Turning the output off replaces the frame counts with a stopped message.
            Assert.Equal("Output stopped", Text(Camera + "BmdOutputUI/_textOutputInfo"));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void DeckLinkOutputSavedOnSendsTheCopyWhenTheProjectIsOpened()
        {
            using TestScene scene = new TestScene().Start();
            // The DeckLink output is enabled on the NDI module before the save, so the project
            // stores it as on.
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleNdi", "toggle " + Strips + "New NDI/BmdOutputUI/_toggleOutputEnable on");
            Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
            scene.Do("click Canvas/Project/_buttonSaveProject");
            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(scene.Folder, "New Project.vvb") });
            scene.Do("click Canvas/Project/_buttonLoadProject");
            Engine.Run(1.5f);

            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            BmdOutputUI bmd = module.ModuleUI.GetComponentInChildren<BmdOutputUI>();
            DeckLinkOutput card = (DeckLinkOutput)SceneBuilder.Get(bmd, "_deckLinkOutput");
            // After the load, the recreated output sends its own texture copied from the loaded
            // module's picture.
            Assert.Same(SceneBuilder.Get(bmd, "_outputTexture"), card._defaultTexture);
            Assert.Same(module.ModuleUI.Texture, ((RenderTexture)card._defaultTexture).BlitSource);
        }

        [Fact]
        public void DisplayOutputFitsTheModulePictureToTheChosenDisplayAndSavesTheChoice()
        {
            using TestScene scene = new TestScene().Start();
            ModuleData camera = AddCamera(scene);
            scene.Do("toggle " + Camera + "DisplayOutputUI/_toggleDisplayEnable on");
            // The settings file is deleted so that its reappearance shows the display choice saved
            // it.
            File.Delete(scene.SettingsFile);
            scene.Do("choose " + Camera + "DisplayOutputUI/_dropdownDisplayIndex 1");

            RawImage fullscreen = RackConsole.Find("FullscreenDisplay DirectShowModule/_fullscreenMonitorDisplay", true).GetComponent<RawImage>();
            Assert.Equal((1, true), (camera.DisplayOutput.DisplayIndex, camera.DisplayOutput.DisplayEnable));
            // 1440 x 1080 keeps the 4:3 shape of the 640 x 480 camera picture.
            Assert.Equal(new Vector2(1440f, 1080f), fullscreen.rectTransform.sizeDelta);
            Assert.Same(camera.ModuleUI.Texture, ((RenderTexture)fullscreen.texture).BlitSource);
            Assert.True(File.Exists(scene.SettingsFile));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void RecordWritesANumberedFileWithTheChosenSettingsAndStopsTheModule()
        {
            using TestScene scene = new TestScene().Start();
            ModuleData camera = AddCamera(scene);
            string recorder = Camera + "RecorderUI/";
            DateTime today = DateTime.Today;
            // Date part of take names: year, month and day joined by dashes, with no zero padding.
            string date = today.Year + "-" + today.Month + "-" + today.Day;

            // Without a folder of its own the take goes to the project's Capture folder, named after the rack timecode.
            scene.Do("toggle " + recorder + "_toggleButtonRecord on", "toggle " + recorder + "_toggleButtonRecord off");
            // Single() also checks that exactly one file was written.
            string take = Path.GetFileName(Directory.GetFiles(Path.Combine(scene.Folder, "Capture")).Single());
            // Module name, take number 000, date, then the timecode in hh-mm-ss-ff form.
            Assert.Matches("^New DirecShow - 000 - " + date + @" - \d\d-\d\d-\d\d-\d\d\.mp4$", take);

            string folder = Directory.CreateDirectory(Path.Combine(scene.Folder, "Takes")).FullName;
            // An existing take numbered 000 in the chosen folder makes the next take 001.
            File.WriteAllText(Path.Combine(folder, "New DirecShow - 000 - " + date + " - 10-20-30-12.avi"), "");
            // Answers the Browse dialog opened in the settings step below.
            Engine.DialogAnswers.Enqueue(new[] { folder });
            // The preset is typed while the format is still Native (frame rate 0).
            scene.Do("click " + recorder + "_buttonRecordSettings", "click " + recorder + "_buttonBrowse", "type " + recorder + "_inputFieldTimecodePreset 10:20:30:12",
                "choose " + recorder + "_dropdownFormat 1", "choose " + recorder + "_dropdownCodec 2", "choose " + recorder + "_dropdownTimecodeSource 2",
                "type " + recorder + "_average 20", "type " + recorder + "_maximum 40", "slide " + recorder + "_quality 0.5", "toggle " + recorder + "_hardDdecoder off",
                "slide " + recorder + "_frameInterval 1");
            // Marks how many texts have been shown, so later checks look only at new ones.
            int shown = scene.Texts.Count;
            scene.Do("toggle " + recorder + "_toggleButtonRecord on");
            Engine.Run(1.5f);
            // Format 1 records at 1280x720.
            Assert.StartsWith("Recording \n1280x720 ", Text(recorder + "_textRecordStatus"));
            // The timecode text counts from zero: about 1.5 s in, it shows second 01.
            Assert.Matches(@"^00:00:01:\d\d$", Text(recorder + "_textTimecode"));
            Assert.Contains("Recording", scene.Texts.Skip(shown));

            shown = scene.Texts.Count;
            scene.Do("toggle " + recorder + "_toggleButtonRecord off");
            Assert.Contains("Stopped", scene.Texts.Skip(shown));
            // The take carries the preset timecode and the .avi extension, numbered 001 after the
            // existing 000.
            string file = File.ReadAllText(Path.Combine(folder, "New DirecShow - 001 - " + date + " - 10-20-30-12.avi"));
            Assert.Contains("size: 1280x720", file);
            // Bitrates are typed in megabits and written multiplied by 1,000,000: 20 gives
            // 20000000.
            Assert.Contains("video codec: Motion JPEG, average bitrate 20000000, maximum bitrate 40000000, quality 0.5, keyframe interval 1, hardware encoding False", file);
            Assert.Contains("frames: ", file);

            Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
            scene.Do("click Canvas/Project/_buttonSaveProject");
            // Reads the saved project back to check that each recorder setting was stored.
            RecorderData saved = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(scene.Folder, "New Project.vvb")).ModulesData[0].Recorder;
            Assert.Equal((folder, "Motion JPEG", 1280, RecorderData.TimecodeSources.Preset, "10:20:30:12"), (saved.Path, saved.CodecName, saved.VideoStandard.Width, saved.TimecodeSource, saved.TimecodePreset));
            Assert.Equal((20f, 40f, 0.5f, false, 1f), (saved.average, saved.maximum, saved.quality, saved.hardDdecoder, saved.frameInterval));

            // A recorder whose standard is not set opens with the rest of its settings.
            ModuleData copy = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(scene.Folder, "New Project.vvb")).ModulesData[0];
            // Clearing VideoStandard tests a load without it; LoadModule builds the module UI from
            // the copy.
            copy.Recorder.VideoStandard = null;
            scene.Rack.ProjectUI.ProjectData.ModulesData.Add(copy);
            scene.Rack.ProjectUI.ModuleListUI.LoadModule(copy);
            Engine.Run(0.2f);
            Assert.Equal("10:20:30:12", ((TMP_InputField)SceneBuilder.Get(copy.ModuleUI.GetComponentInChildren<RecorderUI>(), "_inputFieldTimecodePreset")).text);
            // Loading fills in a standard when none was saved.
            Assert.NotNull(copy.Recorder.VideoStandard);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }
    }
}
