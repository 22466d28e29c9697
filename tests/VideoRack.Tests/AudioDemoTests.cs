using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace VideoRack.Tests
{
    public class AudioDemoTests
    {
        [Fact]
        public void DemoListsTheDeviceThenRecordsPausesResumesStopsAndSetsTheGain()
        {
            Engine.Reset();
            try
            {
                AudioDemoScene.Build();
                Engine.Run(0.3f);
                GuiControl devices = Engine.GuiControls.Single(control => control.Kind == "grid");
                // The 0.3 s run before this gives the scene frames to fill the grid.
                Assert.Contains(devices.Options, option => option.Contains("Microphone (Stand-in)"));

                Input("Microphone");
                Assert.Equal(0, Engine.GuiControls.Single(control => control.Kind == "grid").Value);
                Input("Record");
                // The expected state texts end with a space, so the comparison is exact, trailing
                // space included.
                Assert.Equal("State = Recording OK ", State());
                Input("Pause");
                Assert.Equal("State = Recording / Paused OK ", State());
                Input("Resume");
                Assert.Equal("State = Recording OK ", State());
                Input("Stop");
                Assert.Equal("State = Stopped OK ", State());
                Input("Gain", 2.0f);
                // A gain factor of 2.0 reads as 200 %: the factor times 100.
                Assert.Contains(Engine.GuiControls, control => control.Kind == "label" && control.Text == "200 %");
            }
            finally
            {
                // Engine state is global, so it is reset in finally to keep a failed assertion
                // from leaking state into other tests.
                Engine.Reset();
            }
        }

        // As the console does: the control takes the input on the next pass, then frames run.
        private static void Input(string text, object value = null)
        {
            Engine.GuiInput(text, value);
            Engine.Run(0.1f);
        }

        private static string State()
        {
            return Engine.GuiControls.Single(control => control.Kind == "label" && control.Text.StartsWith("State = ")).Text;
        }
    }
}
