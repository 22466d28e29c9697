/*
 * Starts the scene three times over one folder: the first run writes default settings, the second
 * loads them, and later runs fall back to defaults when the file is broken.
 */
using System.IO;
using Xunit;

namespace VideoRack.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartWritesDefaultsThenLoadsThemAndFallsBackOnMalformedFile()
        {
            string folder, settings;
            using (TestScene first = new TestScene().Start())
            {
                folder = first.Folder;
                Assert.Contains("Default settings file created", first.Texts);
                settings = first.SettingsFile;
                // The default folder is created under the Documents folder that the scene set up
                // inside the test folder.
                Assert.True(Directory.Exists(Path.Combine(folder, "Documents", ProjectUI.DefaultFolderName)));
                Assert.Contains(" v 1.0", first.Texts);
            }

            using (TestScene second = new TestScene(folder).Start())
            {
                // The message shows the settings path relative to the test folder.
                Assert.Contains("Settings loaded from " + Path.GetRelativePath(folder, settings), second.Texts);
            }

            // Truncated XML with unclosed elements fails to parse.
            File.WriteAllText(settings, "<VideoRackData><ViewMode>");
            using (TestScene third = new TestScene(folder).Start())
            {
                Assert.Contains("Invalid XML format. Loading default settings.", third.Texts);
                Assert.NotNull(third.Rack.VideoRackData);
            }

            // Well-formed XML that isn't settings takes the same path.
            foreach (string notSettings in new[] { "<VideoRackData><RemotePort>abc</RemotePort></VideoRackData>", "<Other />" })
            {
                // A number field holding "abc" and a document with the wrong root element are both
                // rejected like malformed XML, and the rack still ends up with settings data.
                File.WriteAllText(settings, notSettings);
                using TestScene scene = new TestScene(folder).Start();
                Assert.Contains("Invalid XML format. Loading default settings.", scene.Texts);
                Assert.NotNull(scene.Rack.VideoRackData);
            }
        }
    }
}
