/*
 * Drives the rack's module list through the same UI commands a user would give, then checks that
 * the project data and the three views (strips, rows and tiles) agree. Each test starts a fresh
 * TestScene and adds modules with the add-panel buttons. It then acts through scene.Do commands,
 * which name objects by their hierarchy path. Views are reached by module name, so renaming or
 * removing a module changes the paths that later steps must use. Assertions compare ProjectData
 * (order, Index, Name, ModuleSelected and settings) with the texts and toggles each view shows.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static VideoRack.Tests.TestScene;
using ModuleTypeNames = VideoRack.ModuleData.ModuleTypeList.ModuleTypeNames;

namespace VideoRack.Tests
{
    public class ModuleTests
    {
        /// <summary>
        /// Path prefix of the add-module panel; each type button is named _buttonAddModule followed
        /// by the type suffix.
        /// </summary>
        private const string AddPanel = "Canvas/AddModule/";
        /// <summary>
        /// Strip, row and tile prefixes: each view holds one child per module, named after the
        /// module, so a rename or a removal changes the path a test must use.
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Rows = "Canvas/Project/ModuleList/Modules View/Viewport/Modules/";
        private const string Tiles = "Canvas/_canvasModuleViewGrid/Tiles View/Viewport/Tiles/";

        [Fact]
        public void AddingEachTypeBuildsItsStripRowAndTileAndSelectsIt()
        {
            using TestScene scene = new TestScene().Start();
            // Button suffixes in add order; two differ from the type names checked below: Bmd
            // gives BmdInput and VideoRack gives VideoRackUI.
            string[] buttons = { "MediaPlayerRenderHeads", "MediaPlayerVlc", "Bmd", "DirectShow", "Ndi", "Hyperdeck", "VideoRack", "Videohub" };
            foreach (string button in buttons)
            {
                // The add panel is opened again before every type button, so each pass adds one
                // module.
                scene.Do("click Canvas/_buttonAddModule", "click " + AddPanel + "_buttonAddModule" + button);
            }
            // Gives the new modules time to settle, including the Videohub remote's attempt to
            // connect.
            Engine.Run(1.5f);

            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // ModulesData follows click order, one entry per button.
            Assert.Equal(new[] { ModuleTypeNames.MediaPlayerRenderHeads, ModuleTypeNames.MediaPlayerVlc, ModuleTypeNames.BmdInput, ModuleTypeNames.DirectShow,
                ModuleTypeNames.Ndi, ModuleTypeNames.Hyperdeck, ModuleTypeNames.VideoRackUI, ModuleTypeNames.Videohub }, project.ModulesData.Select(m => m.Type.Name));
            // Each type fills its own sub-data slot: a player, an input or a remote.
            Assert.IsType<MediaPlayerDataRenderHeads>(project.ModulesData[0].MediaPlayer);
            Assert.IsType<NdiInputData>(project.ModulesData[4].Input);
            Assert.IsType<VideohubRemoteData>(project.ModulesData[7].Remote);
            // Each ModuleData and its ModuleUI point at one another.
            Assert.All(project.ModulesData, module => Assert.Equal(module, module.ModuleUI.ModuleData));
            // TrimEnd drops the trailing slash so Find returns the container itself; rows and
            // tiles each hold one child per module.
            Assert.Equal(8, Player.RackConsole.Find(Rows.TrimEnd('/'), true).transform.childCount);
            Assert.Equal(8, Player.RackConsole.Find(Tiles.TrimEnd('/'), true).transform.childCount);
            // Tile numbers are one-based: the eighth module, at index 7, shows 8.
            Assert.Equal("8", Text(Tiles + "New Videohub/_textModuleNumber"));
            // The last module added is the one selected, and its row toggle shows it.
            Assert.Same(project.ModulesData[7], project.ModuleSelected);
            Assert.True(Player.RackConsole.Find(Rows + "New Videohub", true).GetComponent<Toggle>().isOn);
            // With nothing listening on the local address, the Videohub remote reports that it is
            // disconnected.
            Assert.Contains("Videohub 127.0.0.1 disconnected", scene.Texts);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void RemovingMovingAndRenamingKeepIndexesAndNamesInStep()
        {
            using TestScene scene = new TestScene().Start();
            foreach (string button in new[] { "Bmd", "Ndi", "Videohub" })
            {
                scene.Do("click Canvas/_buttonAddModule", "click " + AddPanel + "_buttonAddModule" + button);
            }
            ProjectData project = scene.Rack.ProjectUI.ProjectData;

            // Moving Videohub up swaps it with NDI, giving BMD, Videohub, NDI; the rename then
            // changes the NDI module's name, and with it the path of its row and tile.
            scene.Do("click " + Strips + "New Videohub/_buttonMoveUp", "type " + Strips + "New NDI/_inputFieldModuleName Camera 2");
            Assert.Equal(new[] { "New BMD", "New Videohub", "Camera 2" }, project.ModulesData.Select(m => m.Name));
            // Index is rewritten after the move so that it matches list position, 0 to 2.
            Assert.Equal(new[] { 0, 1, 2 }, project.ModulesData.Select(m => m.Index));
            // Shown numbers are Index plus one: Camera 2 at index 2 shows 3 in its row.
            Assert.Equal("3", Text(Rows + "Camera 2/_textModuleNumber"));
            Assert.Equal("Camera 2", Text(Tiles + "Camera 2/_textModuleName"));
            Assert.Equal("2", Text(Strips + "New Videohub/_textModuleNumber"));

            // Closing BMD removes both its data and its strip; the others shift down, Videohub to
            // 1 and Camera 2 to 2.
            scene.Do("click " + Strips + "New BMD/_buttonClose");
            Assert.Equal(new[] { "New Videohub", "Camera 2" }, project.ModulesData.Select(m => m.Name));
            Assert.Equal("1", Text(Rows + "New Videohub/_textModuleNumber"));
            Assert.Equal("2", Text(Strips + "Camera 2/_textModuleNumber"));
            Assert.Null(Player.RackConsole.Find(Strips + "New BMD", false));

            // Moving a module that isn't selected selects it, and its row alone is on.
            scene.Do("click " + Strips + "Camera 2/_buttonMoveUp");
            Assert.True(Player.RackConsole.Find(Rows + "Camera 2", true).GetComponent<Toggle>().isOn);
            // Clicking a row selects that module; after the move, Videohub sits at index 1.
            scene.Do("click " + Rows + "New Videohub");
            Assert.Same(project.ModulesData[1], project.ModuleSelected);
        }

        [Fact]
        public void SelectingFromRowTileOrKeypadReachesStripRowAndTile()
        {
            using TestScene scene = new TestScene().Start();
            foreach (string button in new[] { "VideoRack", "Videohub" })
            {
                scene.Do("click Canvas/_buttonAddModule", "click " + AddPanel + "_buttonAddModule" + button);
            }
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // A scroll view may leave its viewport unset: the focus animation then uses the view's own rect.
            Player.RackConsole.Find("Canvas/_canvasModuleViewList/Strips View", true).GetComponent<ScrollRect>().viewport = null;

            // The path uses ModulesData[0].Name, the VideoRack module's default name.
            scene.Do("toggle " + Rows + project.ModulesData[0].Name + " on");
            Assert.Same(project.ModulesData[0], project.ModuleSelected);
            // One row selection reaches the module's own toggle, the monitor's _moduleToMonitor
            // and the tile toggle, while the other tile stays off.
            Assert.True(((Toggle)Player.SceneBuilder.Get(project.ModulesData[0].ModuleUI, "_toggleModule")).isOn);
            Assert.Same(project.ModulesData[0], Player.SceneBuilder.Get(scene.Rack.MonitorUI, "_moduleToMonitor"));
            Assert.True(Player.RackConsole.Find(Tiles + project.ModulesData[0].Name, true).GetComponent<Toggle>().isOn);
            Assert.False(Player.RackConsole.Find(Tiles + "New Videohub", true).GetComponent<Toggle>().isOn);

            // Ctrl with a keypad digit selects by one-based number: Keypad2 picks index 1.
            scene.Do("key LeftControl Keypad2");
            Assert.Same(project.ModulesData[1], project.ModuleSelected);
            Assert.True(Player.RackConsole.Find(Rows + "New Videohub", true).GetComponent<Toggle>().isOn);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void ModuleSettingsPopupStoresMonitorSourceRouterInputAndBus()
        {
            using TestScene scene = new TestScene().Start();
            // Opens the settings popup on the NDI strip so that its controls exist under the
            // strip's path.
            scene.Do("click Canvas/_buttonAddModule", "click " + AddPanel + "_buttonAddModuleNdi", "click " + Strips + "New NDI/_buttonModuleSettings");
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];

            // Dropdown entry 1 is the BMD monitor type. The router input is typed one-based, so 4
            // is stored as index 3, while the audio bus keeps the chosen dropdown index 3.
            scene.Do("choose " + Strips + "New NDI/_ModuleSettingsPopUp/_dropdownMonitorSource 1", "type " + Strips + "New NDI/_ModuleSettingsPopUp/_inputFieldRouterInput 4",
                "choose " + Strips + "New NDI/_ModuleSettingsPopUp/_dropdownAudioBus 3");
            Assert.Equal(ModuleData.MonitorSettingsData.MonitorTypes.BMD, module.MonitorSettings.MonitorType);
            Assert.Equal(3, module.MonitorSettings.RouterInputIndex);
            Assert.Equal(3, module.AudioBus);
            // With the BMD monitor type chosen, the router input field is editable.
            Assert.True(Player.RackConsole.Find(Strips + "New NDI/_ModuleSettingsPopUp/_inputFieldRouterInput", true).GetComponent<TMP_InputField>().interactable);
        }
    }
}
