/*
 * Drives an AudioStreamInput2D component from a device list, transport buttons and per-channel
 * signal meters. Start waits for the component to report ready, lists FMOD recording inputs, then
 * creates one cube per Unity output channel and sizes the energy list to match. While recording,
 * Update sums squared output samples per channel and copies per-channel scale and rotation from
 * rmsPerChannelToTransforms onto the cubes. OnGUI draws the list and controls, and a changed
 * selection stops recording and assigns recordDeviceId. The public On* handlers store status
 * strings per game object name for OnGUI to print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMODUnity;
using UnityEngine;
using AudioStream;
using AudioStreamSupport;

namespace AudioStreamDemo {
	/// <summary>
	/// Start, Update and OnGUI also run in the editor, but the device list is filled only in play
	/// mode, so outside it OnGUI stops after its header labels.
	/// </summary>
	[ExecuteInEditMode]
	public class AudioStreamInput2DDemo : MonoBehaviour {

		public AudioStreamInput2D audioStreamInput;
		public AudioTexture_OutputData audioTexture_OutputData;
		public AudioTexture_SpectrumData audioTexture_SpectrumData;
		/// <summary>
		/// Replaced as a whole by each AvailableInputs query; the selection grid and both
		/// device-assignment paths index into it.
		/// </summary>
		List<FMOD_SystemW.INPUT_DEVICE_INFO> availableInputs = new List<FMOD_SystemW.INPUT_DEVICE_INFO>();
		/// <summary>
		/// Grid index into availableInputs; it must stay below Count whenever it is used to read an
		/// entry.
		/// </summary>
		int selectedListInput = 0;
		/// <summary>
		/// Keyed by game object name, so a later event for the same object overwrites its earlier
		/// message.
		/// </summary>
		Dictionary<string,string> inputStreamsStatesFromEvents = new Dictionary<string,string>();
		Dictionary<string,string> inputNotificationStatesFromEvents = new Dictionary<string,string>();
		/// <summary>
		/// Starts at -1 so the first OnGUI pass always differs from selectedListInput and assigns a
		/// device; resetting it to -1 forces that assignment again.
		/// </summary>
		int previousSelectedListInput = -1;
		/// <summary>
		/// Kept so the same device can be found by guid after the list is rebuilt and its index
		/// shifts.
		/// </summary>
		FMOD_SystemW.INPUT_DEVICE_INFO inputDevice;
		uint dspBufferLength, dspBufferCount;
		/// <summary>
		/// Each Update reads 512 samples per channel into this buffer.
		/// </summary>
		float[] recBuffer = new float[512];
		/// <summary>
		/// One entry per output channel, each holding the plain sum of squares of the 512 samples,
		/// without averaging or a square root.
		/// </summary>
		List<float> signalChannelsEnergies = new List<float>();
		bool includeLoopbacks = true;
		int outputChannels = 0;
		/// <summary>
		/// SetChannels is called in Start with the output channel count; Update then reads one
		/// scale and one rotation per channel index.
		/// </summary>
		[SerializeField] public RMSPerChannelToTransforms rmsPerChannelToTransforms;

		//GUI scroll
		UnityEngine.Vector2 scrollPosition1 = UnityEngine.Vector2.zero;
		UnityEngine.Vector2 scrollPosition2 = UnityEngine.Vector2.zero;



		/// <summary>
		/// Indexed like signalChannelsEnergies, with one cube per output channel.
		/// </summary>
		GameObject[] cubes;



		public void OnRecordingStarted(string goName) {
			inputStreamsStatesFromEvents[goName] = "recording";
		}
		/// <summary>
		/// Unpausing maps back to "recording" rather than to a separate state.
		/// </summary>
		public void OnRecordingPaused(string goName, bool paused) {
			inputStreamsStatesFromEvents[goName] = paused ? "paused" : "recording";
		}
		public void OnRecordingStopped(string goName) {
			inputStreamsStatesFromEvents[goName] = "stopped";
		}
		public void OnError(string goName, string msg) {
			inputStreamsStatesFromEvents[goName] = msg;
		}
		public void OnError_InputNotification(string goName, string msg) {
		    inputNotificationStatesFromEvents[goName] = msg;
        }
		/// <summary>
		/// An empty query leaves the old list untouched. Because previousSelectedListInput is not
		/// updated here, a changed index makes the next OnGUI pass stop recording and assign the
		/// device again.
		/// </summary>
		public void OnRecordDevicesChanged(string goName) {
			var inputs = FMOD_SystemW.AvailableInputs(
                audioStreamInput.logLevel,
				audioStreamInput.gameObject.name,
				audioStreamInput.OnError, includeLoopbacks);
			if (inputs.Count < 1) return;

		    availableInputs = inputs;

			FMOD_SystemW.INPUT_DEVICE_INFO familiar = availableInputs.FirstOrDefault(f => f.guid == inputDevice.guid);
			// If the previously chosen device is still present, its new index is kept; otherwise
			// the selection falls back to the first entry.
			if (familiar.guid != Guid.Empty) {
				selectedListInput = availableInputs.IndexOf(familiar);
			} else {
				selectedListInput = 0;
			}
			inputDevice = availableInputs[selectedListInput];
			audioStreamInput.recordDeviceId = availableInputs[selectedListInput].id;
		}

		/// <summary>
		/// Coroutine that yields one frame at a time until the input component reports ready, so
		/// every later call here sees an initialised component.
		/// </summary>
		System.Collections.IEnumerator Start() {
			while (!audioStreamInput.ready) yield return null;
			

			if (Application.isPlaying) {
				string availableInputsStr = "Available inputs:" + Environment.NewLine;
				availableInputs = FMOD_SystemW.AvailableInputs(
                    audioStreamInput.logLevel,
					audioStreamInput.gameObject.name,
					audioStreamInput.OnError, includeLoopbacks);
				for (int i = 0; i < availableInputs.Count; i++) {
					availableInputsStr += string.Format("#{0}: id: {1} - {2}{3}", i, availableInputs[i].id, availableInputs[i].name, Environment.NewLine);
				}
				Debug.Log(availableInputsStr);
			}
            // Initial read only; OnGUI reads these values again on every pass.
            audioStreamInput.GetDSPBufferSize(out dspBufferLength, out dspBufferCount);

			outputChannels = UnityAudio.ChannelsFromUnityDefaultSpeakerMode();
			rmsPerChannelToTransforms.SetChannels(outputChannels);
			cubes = new GameObject[outputChannels];
			for (int i = 0; i < outputChannels; i++) {
				GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube);
				o.gameObject.name = string.Format("Channel #{0}", i.ToString());
				o.transform.rotation = Quaternion.Euler(new Vector3(-45.0f, -35.7f, 0.0f));
				// Cubes are spread evenly across the screen width: with 1200 px and 2 channels, i
				// = 0 gives 1200 * 1/3 = 400 and i = 1 gives 800.
				float screenX  = (float)Camera.main.pixelWidth * ((i + 1) / (float)(outputChannels + 1));
				float z = Mathf.Abs(Camera.main.transform.position.z);
				Ray ray = Camera.main.ScreenPointToRay( new Vector3(screenX, 0, 0) );
				// Only the ray's x, scaled by the camera's distance along z, is used,
				// approximating where that screen column meets the z = 0 plane; y and z are pinned
				// to 0.
				o.transform.position = new Vector3((ray.direction*z).x, 0f, 0.0f);

				cubes[i] = o;
			}

		    // Rebuilt with one zero per output channel so Update can assign by index without
		    // adding entries.
		    signalChannelsEnergies = new List<float>();
			for (int i = 0; i < outputChannels; i++) {
				signalChannelsEnergies.Add(0.0f);
			}

			


		}

		void Update() {

			if (audioStreamInput.isRecording) {
				AudioSource audio_ = audioStreamInput.GetComponent<AudioSource>();
				
				for (int j = 0; j < outputChannels; j++) {

					// Channel index j runs over Unity's output channel count, not the input
					// device's channels.
					audio_.GetOutputData(recBuffer, j);

					//rms
					var sum = 0f;
					for (int i = 0; i < recBuffer.Length; i++) {
						sum += recBuffer[i] * recBuffer[i];
					}
					signalChannelsEnergies[j] = sum;

				}

				// Cube transforms come from rmsPerChannelToTransforms, not from
				// signalChannelsEnergies, which is only displayed.
				for (int i = 0; i < outputChannels; i++) {
					cubes[i].transform.localScale = rmsPerChannelToTransforms.scale[i];
					cubes[i].transform.rotation = rmsPerChannelToTransforms.rotation[i];
				}

			}

		}

		void OnGUI() {
			// The version text is shown only when the component reference converts to true.
			AudioStreamDemoSupport.OnGUI_GUIHeader(
				(bool)audioStreamInput ? " " + audioStreamInput.fmodVersion : ""
			);

			UX.OnGUI_AudioTextures(
				audioTexture_OutputData,
				audioTexture_SpectrumData
			);

			
			GUILayout.Label("Choose from available recording devices and press Record.\r\n" +
				"The cube will react to sound and signal energy is computed from AudioSource's GetOutputData for each output channel separately.",
				UX.guiStyleLabelNormal);
			GUILayout.Label("NOTE: you can un/plug device/s from your system during runtime - the device list will update accordingly", UX.guiStyleLabelNormal);
            GUILayout.Label("Available recording devices ((*) indicates system default recording input):", UX.guiStyleLabelNormal);

			// With no devices, the selection grid and all controls are skipped; this return comes
			// before either scroll view begins, so none are left open.
			if (availableInputs.Count < 1) {
				return;
			}

			// The loopback toggle is hidden when ASIO is configured, leaving includeLoopbacks at
			// its current value.
			if (!DevicesConfiguration.Instance.ASIO) {
				bool b = GUILayout.Toggle(includeLoopbacks,
					" Include loopback interfaces [you can turn this off to filter only recording devices Unity's Microphone class can see]\r\n" +
					"Please note: recording from and playing a loopback device will immediately cause feedback loop - " +
					"be sure to mute the AudioSource similarly like in this scene.");
				if (b != includeLoopbacks) {
					includeLoopbacks = b;
					availableInputs = FMOD_SystemW.AvailableInputs(
                        audioStreamInput.logLevel,
						audioStreamInput.gameObject.name,
						audioStreamInput.OnError, includeLoopbacks);
					// The list has been rebuilt, so the old index may point past its end. If that
					// index was not 0, or another device is now at 0, the check below re-applies it.
					selectedListInput = 0;
					if (availableInputs[0].guid != inputDevice.guid) previousSelectedListInput = -1;
				}
			}

			
			scrollPosition1 = GUILayout.BeginScrollView(scrollPosition1, new GUIStyle());


			// Single-column grid that returns the clicked index or the unchanged current one.
			selectedListInput = GUILayout.SelectionGrid(selectedListInput,
				availableInputs.Select((input, index) => {
					return string.Format("{0}[Input #{1} |ID {2}|] {3} rate: {4} speaker mode: {5} channels: {6}",
                        input.isDefault ? "(*) " : "",
                        index,
                        input.id,
                        input.name,
                        input.samplerate,
                        input.speakermode,
					    input.channels
					);
				}).ToArray(), 1,
				UX.guiStyleButtonNormal, GUILayout.MaxWidth(Screen.width));

			// In play mode recording stops on a new selection, and it is not restarted here; the
			// next Record uses the new recordDeviceId.
			if (selectedListInput != previousSelectedListInput) {
				if (Application.isPlaying) {
					audioStreamInput.Stop();
				}
				inputDevice = availableInputs[selectedListInput];
				audioStreamInput.recordDeviceId = availableInputs[selectedListInput].id;
				previousSelectedListInput = selectedListInput;
			}

			GUILayout.EndScrollView();


			GUI.color = Color.yellow;
			foreach (KeyValuePair<string, string> kv in inputStreamsStatesFromEvents) {
				GUILayout.Label(string.Format("{0} : {1}", kv.Key, kv.Value), UX.guiStyleLabelNormal);
			}
			foreach (KeyValuePair<string, string> kv in inputNotificationStatesFromEvents) {
				GUILayout.Label(string.Format("{0} : {1}", kv.Key, kv.Value), UX.guiStyleLabelNormal);
			}


			scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, new GUIStyle());


			GUI.color = Color.white;

            RESULT res = default(RESULT);
			// Fills res with the last FMOD result, which is printed next to the state.
			string lastError = audioStreamInput.GetLastError(ref res);
			GUILayout.Label(audioStreamInput.GetType() + "   ========================================", UX.guiStyleLabelSmall);
			GUILayout.Label(string.Format("State = {0} {1}", 
				audioStreamInput.isRecording ? "Recording" + (audioStreamInput.isPaused ? " / Paused" : "") : "Stopped", res.ToString() + " " + lastError
			), UX.guiStyleLabelNormal);
			GUILayout.Label("Signal energy per output channel from GetOutputData: ", UX.guiStyleLabelNormal);
			GUILayout.BeginHorizontal();
			for (int i = 0; i < signalChannelsEnergies.Count; i++) {
				// Rounded to 6 decimals and padded with zeros to 8 characters, so 0.5 becomes
				// "0.5" and then "0.500000".
				GUILayout.Label(string.Format("CH #" + i + ": {0}", Math.Round(signalChannelsEnergies[i], 6).ToString().PadRight(8, '0'))
				);
			}
			GUILayout.EndHorizontal();

			audioStreamInput.GetDSPBufferSize(out dspBufferLength, out dspBufferCount);
			GUILayout.BeginHorizontal();
			GUILayout.Label("DSP buffer length: ");
			GUILayout.Label(dspBufferLength.ToString());
			GUILayout.Label("DSP buffer count: ");
			GUILayout.Label(dspBufferCount.ToString());
			GUILayout.EndHorizontal();


			GUILayout.Label(string.Format("Input mixer latency average: {0} ms", (float)audioStreamInput.latencyAverage), UX.guiStyleLabelNormal);

			#region AudioStream
			{
				// Changing this setting stops and restarts an active recording so the new
				// resampling mode is applied.
				bool b = GUILayout.Toggle(audioStreamInput.useUnityToResampleAndMapChannels,
					"Use Unity to resample and map inputs to outputs (note: might drift over time)");
				GUILayout.Label(
					"^ when OFF a custom resampler is used which should help with drifting; mapping of inputs to outputs is done automatically in that case (displayed below); it's possible to provide a custom mix matrix if needed");
				GUILayout.Label("Recording will automatically restart if it was running after changing these.",
					UX.guiStyleLabelNormal);
				if (b != audioStreamInput.useUnityToResampleAndMapChannels) {
					audioStreamInput.useUnityToResampleAndMapChannels = b;
					if (audioStreamInput.isRecording) {
						audioStreamInput.Stop();
						audioStreamInput.Record();
					}
				}

				// The mix matrix is shown only while the custom resampler is in use; dimension 0
				// is printed as rows and dimension 1 as columns.
				if (!audioStreamInput.useUnityToResampleAndMapChannels) {
					GUILayout.Label("Current mix matrix (rows - output speakers, columns - input channels):", UX.guiStyleLabelMiddle);
					float[,] matrix = audioStreamInput.GetMixMatrix();
					if (matrix != null && matrix.Rank == 2) {
						for (int y = 0; y < matrix.GetLength(0); y++) {
							string s = string.Empty;
							for (int x = 0; x < matrix.GetLength(1); x++) {
								s += ("      " + matrix[y, x]);
							}
							GUILayout.Label(s, UX.guiStyleLabelSmall);
						}
					}
				}

				GUILayout.BeginHorizontal();
				GUILayout.Label("Gain: ", UX.guiStyleLabelNormal);
                // Slider range is 0 to 5, shown as a percentage, so a gain of 1.5 displays as 150
                // %.
                audioStreamInput.recordGain = GUILayout.HorizontalSlider(audioStreamInput.recordGain, 0.0f, 5.0f);
				GUILayout.Label(Mathf.Round(audioStreamInput.recordGain * 100.0f) + " %", UX.guiStyleLabelNormal);
				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				if (GUILayout.Button(audioStreamInput.isRecording ? "Stop" : "Record", UX.guiStyleButtonNormal)) {
					if (audioStreamInput.isRecording) {
						audioStreamInput.Stop();
					} else {
						audioStreamInput.Record();
					}
				}

                // Pause and Resume are offered only while recording.
                if (audioStreamInput.isRecording) {
                    if (GUILayout.Button(audioStreamInput.isPaused ? "Resume" : "Pause", UX.guiStyleButtonNormal)) {
                        if (audioStreamInput.isPaused) {
                            audioStreamInput.Pause(false);
                        } else {
                            audioStreamInput.Pause(true);
                        }
                    }
                }

	            GUILayout.EndHorizontal();

				// The AudioSourceMute component is looked up on the input's game object on every
				// GUI pass, and the toggle writes straight to its mute flag.
				audioStreamInput.GetComponent<AudioSourceMute>().mute =
					GUILayout.Toggle(audioStreamInput.GetComponent<AudioSourceMute>().mute, "Mute output");

				GUILayout.Space(40);
			}

			// Closes the second scroll view, which was opened before the state labels.
			GUILayout.EndScrollView();

			#endregion
		}
	}
}
