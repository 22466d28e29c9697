/*
 * Remote-controls a networked video recorder/player through a line-based text protocol over TCP,
 * using SocketUtilities.AsyncClient. Public command methods build one or more CRLF-terminated
 * command lines and enqueue them. Replies come back line by line into ProcessLine, which reports
 * single-line errors and confirmations at once. It buffers multi-line blocks in _dataBlock until a
 * blank line, then passes each block to a parser chosen by its header. Each parser merges the
 * reply into the cached state and assigns it through a property whose setter raises
 * HyperdeckRemoteEvent with the kind of change, so listeners reread that property. The connection
 * counts as Connected only once the connection-info block arrives, and that block also triggers
 * the initial notify, remote, configuration, slot, disk and timeline requests.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Linq;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;
using System.Threading.Tasks;

namespace BmdUtilities
{
	#region BMD_HyperdeckRemote_Client_TCP_class
	
	public class HyperdeckRemote
	{
		#region Constants
		/// <summary>
		/// Terminator appended to every command and used in replies to find line and value ends;
		/// parsers skip past it using its two-character length.
		/// </summary>
		private const string _eol = "\r\n";
		/// <summary>
		/// TCP port passed to StartClient by Connect.
		/// </summary>
		private const int _port = 9993;
		#endregion

		#region Events and methods for sending events
		/// <summary>
		/// Raised by every state property setter. The args carry only the kind of change, so a
		/// handler reads the matching property to get the data, for example TransportInfo after a
		/// TransportInfo event.
		/// </summary>
		public event EventHandler<HyperdeckRemoteEventArgs> HyperdeckRemoteEvent;
		public class HyperdeckRemoteEventArgs : EventArgs                                                   // class used to pass arguments when raising the event
		{
			public enum HyperdeckRemoteEventTypes
			{
				ConnectionStateChanged,
				Configuration,
				ClipList,
				TransportInfo,
				Timeline,
				Error,
				Message,
				DiskFormatToken,
				SlotInfo,
				DroppedFrame
			}
			public HyperdeckRemoteEventTypes HyperdeckRemoteEventType;
			public HyperdeckRemoteEventArgs(HyperdeckRemoteEventTypes hyperdeckRemoteEventType)
			{
				this.HyperdeckRemoteEventType = hyperdeckRemoteEventType;
			}
		}
		protected virtual void OnHyperdeckRemoteEvent(HyperdeckRemoteEventArgs args)     // protected, virtual method used to raise the event - virtual allows inheriting classes to override the event mechanism
		{
			HyperdeckRemoteEvent?.Invoke(this, args);  // if event has delegates then invoke them, passing this instance and the event args type specific to this event
		}
		#endregion

		#region Class member definitions
		/// <summary>
		/// Strings sent verbatim by FormatDiskPrepare, whose int argument indexes this array.
		/// Unlike the tables below, this one belongs to each instance.
		/// </summary>
		public string[] FilesystemFormat = new string[] { "exFAT", "HFS+"};
		/// <summary>
		/// The setter methods take an index into these tables and send the string verbatim, so the
		/// order of entries is part of the API. An index outside an array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string[] AudioInput = { "embedded", "XLR", "RCA" };
		public static string[] AudioInputChannels = { "2", "4", "8", "16" };
		public static string[] VideoInput = { "SDI", "HDMI", "component" };
		public static string[] FileFormat = { "QuickTimeProResHQ", "QuickTimeProRes", "QuickTimeProResLT", "QuickTimeProResProxy", "QuickTimeDNxHD220", "QuickTimeDNxHR_HQX", "QuickTimeDNxHD45", "QuickTimeDNxHD145", "QuickTimeDNxHR_SQ", "DNxHD220", "DNxHR_HQX", "DNxHD45", "DNxHD145", "DNxHR_SQ", "DNxHR_LB", "H.264Low", "H.264Medium", "H.264High", "QuickTimeUncompressed", "QuicktimeDNxHR_LB" };
		public static string[] AudioCodec = { "AAC", "PCM" };
		public static string[] TimecodeInput = { "external", "embedded", "preset", "clip" };
		public static string[] RecordTrigger = { "none", "recordbit", "timecoderun" };
		/// <summary>
		/// Speed ladder walked through _speedIndex by FastBackward and FastForward. Index 7 is 0
		/// (still) and index 10 is 100 (normal play), so from normal play one FastForward step
		/// gives 200 and one FastBackward step gives 50.
		/// </summary>
		public static int[] SpeedStepValues = { -1600, -800, -400, -200, -100, -50, -25, 0, 25, 50, 100, 200, 400, 800, 1600 };

		public enum ConnectionStates
		{
			Connected,
			Disconnected,
		}

		public struct DeviceInfoData
		{
			public string ProtocolVersion;
			public string Model;
		}

		public struct ConfigurationData
		{
			public string AudioInput;
			public string VideoInput;
			public string FileFormat;
			public string AudioCodec;
			public string TimecodeInput;
			public string TimecodePreset;
			public string AudioInputChannels;
			public string RecordTrigger;
			public string RecordPrefix;
			public bool AppendTimestamp;

		}
		public struct SlotInfoData
		{
			public int SlotId;
			public string Status;
			public string VolumeName;
			public string RecordingTime;
			public string VideoFormat;
		}

		public struct TransportInfoData
		{
			public string Status;
			public int Speed;
			public int SlotId;
			public int ClipId;
			public bool SingleClip;
			public string DisplayTimecode;
			public string Timecode;
			public string VideoFormat;
			public bool Loop;
		}

		public struct ClipInfoData
		{
			public int ClipId;
			public string Name;
			public string FileFormat;
			public string VideoFormat;
			public string Duration;
		}

		/// <summary>
		/// This is a class, so code that edits Timeline.ClipList in place changes the shared
		/// instance without raising the Timeline event. Only assigning Timeline itself raises it.
		/// </summary>
		public class TimelineData
		{
			public int ClipCount;
			public List<ClipData> ClipList;

			/// <summary>
			/// ClipData is a struct, so an element read from ClipList is a copy. Edits must be
			/// written back by index, as SetClipIn and the other clip methods do.
			/// </summary>
			public struct ClipData
			{
				public int Id;
				public string StartTimecode;
				public string DurationTimecode;
				public string InTimecode;
				public string OutTimecode;
				public string Name;
			}
		}

		/// <summary>
		/// Backing fields for the event-raising properties. The parsers read the current values to
		/// fill in any field that a partial reply leaves out.
		/// </summary>
		private HyperdeckRemote.ConnectionStates _connectionState;
		private HyperdeckRemote.SlotInfoData _slotInfo;
		private HyperdeckRemote.ConfigurationData _configuration;
		private List<HyperdeckRemote.ClipInfoData> _clipList;
		private HyperdeckRemote.TimelineData _timeline;
		private HyperdeckRemote.TransportInfoData _transportInfo;
		private string _diskFormatToken;
		private string _lastError;
		private string _message;
		private int _droppedFrames;

		/// <summary>
		/// Created once in the constructor; every command goes through its queue.
		/// </summary>
		private readonly SocketUtilities.AsyncClient _asyncClient;
		/// <summary>
		/// Collects the lines of the current multi-line reply, each with its own terminator, until
		/// ProcessLine sees a blank line. It is emptied after each recognised block.
		/// </summary>
		private string _dataBlock;
		/// <summary>
		/// Position in SpeedStepValues. Transport commands set it to 7 or 10, and
		/// FastBackward/FastForward step it. It starts at 0 (-1600) until one of those commands
		/// sets it.
		/// </summary>
		private int _speedIndex;
		/// <summary>
		/// Set by Record. Cleared when a later transport notification reports "preview", which also
		/// triggers a timeline resend.
		/// </summary>
		private bool _recording;
		#endregion

		#region Class properties

		/// <summary>
		/// The setter raises ConnectionStateChanged on every assignment, even when the value is
		/// unchanged. The constructor's assignment runs before any handler can subscribe.
		/// </summary>
		public ConnectionStates ConnectionState
		{
			get { return _connectionState; }
			private set 
			{ 
				_connectionState = value; 
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.ConnectionStateChanged));
			} 
		}

		/// <summary>
		/// Plain property with no event. ProcessLine sets ConnectionState before this, so a
		/// ConnectionStateChanged handler still sees the DeviceInfo from before the connection
		/// block.
		/// </summary>
		public DeviceInfoData DeviceInfo { get; set; }

		public SlotInfoData SlotInfo
		{
			get { return _slotInfo; }
			private set 
			{ 
				_slotInfo = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.SlotInfo));
			} 
		}

		public ConfigurationData Configuration
		{
			get { return _configuration; }
			private set 
			{ 
				_configuration = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Configuration));
			} 
		}

		public List<ClipInfoData> ClipList
		{
			get { return _clipList; }
			private set 
			{ 
				_clipList = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.ClipList));
			} 
		}

		public TimelineData Timeline 
		{
			get { return _timeline; }
			private set
			{
				_timeline = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Timeline));
			}
		}

		public TransportInfoData TransportInfo
		{
			get { return _transportInfo; }
			private set 
			{ 
				_transportInfo = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.TransportInfo));
			} 
		}

		public string DiskFormatToken
		{
			get { return _diskFormatToken; }
			private set 
			{ 
				_diskFormatToken = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.DiskFormatToken));
			} 
		}

		/// <summary>
		/// Raises no event. It is recomputed from the merged video format in each parsed transport
		/// block, and its Framerate drives every timecode conversion in the clip In/Out and
		/// timeline code.
		/// </summary>
		public VideoUtilities.VideoStandards.VideoStandard CurrentVideoStandard { get; private set; }

		/// <summary>
		/// The setter is public and raises Error on each write. The code here appends with +=, so
		/// the text grows across errors until someone assigns a new value.
		/// </summary>
		public string LastError
		{
			get { return _lastError; }
			set { 
				_lastError = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Error));
			} 
		}

		/// <summary>
		/// Works like LastError: the code appends with +=, and each append raises a Message event
		/// carrying the whole accumulated text.
		/// </summary>
		public string Message {
			get { return _message; }
			set { 
				_message = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.Message));
			} 
		}
		public int DroppedFrames {
			get { return _droppedFrames; }
			private set { 
				_droppedFrames = value;
				OnHyperdeckRemoteEvent(new HyperdeckRemoteEventArgs(HyperdeckRemoteEventArgs.HyperdeckRemoteEventTypes.DroppedFrame));
			} 
		}
		#endregion //Class properties

		#region Class contructors and destructors
		
		/// <summary>
		/// Nothing is sent until Connect is called. The lists are created here so that ClipList and
		/// Timeline.ClipList are not null before the first reply.
		/// </summary>
		public HyperdeckRemote()
		{
			ConnectionState = ConnectionStates.Disconnected;
			_asyncClient = new SocketUtilities.AsyncClient();
			_asyncClient.AsyncClientEvent += OnAsyncClientEvent;
			_configuration = new HyperdeckRemote.ConfigurationData();
			_clipList = new List<ClipInfoData>();
			_transportInfo = new HyperdeckRemote.TransportInfoData();
			_timeline = new HyperdeckRemote.TimelineData();
			_timeline.ClipList = new List<HyperdeckRemote.TimelineData.ClipData>();
			_dataBlock = string.Empty;
			_recording = false;
			_message = string.Empty;
		}
		/// <summary>
		/// Finalizer; it closes the client and unhooks the handler from the finalizer thread.
		/// </summary>
		~HyperdeckRemote()
		{
			_asyncClient.Disconnect();
			_asyncClient.AsyncClientEvent -= OnAsyncClientEvent;
		}
		#endregion

		#region Hyperdeck commands
		// connect
		public void Connect(string address)
		{
			// Registers ProcessLine as the per-line callback, with _eol as the delimiter.
			// ConnectionState stays Disconnected until the device's connection-info block is
			// parsed.
			_asyncClient.StartClient(address, _port, ProcessLine, _eol);
		}
		public void Disconnect()
		{
			// Queues the quit command, then closes the client.
			_asyncClient.EnqueueCommand("quit" + _eol, true);
			_asyncClient.Disconnect();
		}

		// get info from the device
		public void GetTransportInfo()
		{
			// The reply arrives as a transport-info block and is merged by ParseTransportInfo.
			_asyncClient.EnqueueCommand("transport info" + _eol, false);
		}
		//play
		public void Play()
		{
			// Index 10 is speed 100, so later shuttle steps start from normal play. Resetting
			// DroppedFrames raises a DroppedFrame event.
			_speedIndex = 10;
			_asyncClient.EnqueueCommand("play" + _eol, true);
			DroppedFrames = 0;
		}

		public void Pause()
		{
			// Index 7 is speed 0; pausing is done as a shuttle at zero speed.
			_speedIndex = 7;
			_asyncClient.EnqueueCommand("shuttle: speed: 0" + _eol, true);
		}

		public void Rewind()
		{
			// Jumps to the clip start and leaves the ladder at normal speed (index 10) without
			// sending play.
			_speedIndex = 10;
			_asyncClient.EnqueueCommand("goto: clip: start" + _eol, true);
		}

		public void GotoClipStart()
		{
			_asyncClient.EnqueueCommand("goto: clip: start" + _eol, true);
		}

		public void GotoClipEnd()
		{
			_asyncClient.EnqueueCommand("goto: clip: end" + _eol, true);
		}

		//Go to start of timeline
		public void GotoTimelineStart()
		{
			// Sets the ladder to normal speed and resets the dropped-frame count, as Play does.
			_speedIndex = 10;
			_asyncClient.EnqueueCommand("goto: timeline: start" + _eol, true);
			DroppedFrames = 0;
		}

		public void Stop()
		{
			// Both lines go in one enqueue, so the preview enable follows the stop.
			string cmd = "stop" + _eol;
			cmd += "preview: enable: true" + _eol;
			_asyncClient.EnqueueCommand(cmd, true);
		}
		//record without specifying a file name behaves as if option "append timestamp" is set to "true".
		public void Record()
		{
			// The flag lets the transport notification that later reports "preview" call
			// UpdateTimeline.
			_asyncClient.EnqueueCommand("record" + _eol, true);
			_recording = true;
		}

		public void Record(string filenamePrefix)
		{
			// The prefix is appended verbatim with no quoting.
			_asyncClient.EnqueueCommand("record: name: " + filenamePrefix + _eol, true);
			_recording = true;
		}

		public void SetSpeed(float speed)
		{
			// Clamped to the ladder's end values. For example, 2500 becomes 1600 and the command
			// sent is "play: speed: 1600".
			if (speed < -1600.0f)
			{
				speed = -1600.0f;
			}
			if (speed > 1600.0f)
			{
				speed = 1600.0f;
			}
			_asyncClient.EnqueueCommand("play: speed: " + speed.ToString() + _eol, true);
		}

		public void Next()
		{
			_speedIndex = 10;
			// ClipId is 1-based. At the last clip (ClipId == ClipCount), or with ClipCount 0,
			// nothing is sent, but _speedIndex is still reset.
			if (_transportInfo.ClipId < _timeline.ClipCount)
			{
				_asyncClient.EnqueueCommand("goto: clip id: +1" + _eol, true);
			}
		}

		public void Previous()
		{
			_speedIndex = 10;
			// Nothing is sent when the first clip or no clip (id 0) is selected.
			if (_transportInfo.ClipId > 1)
			{
				_asyncClient.EnqueueCommand("goto: clip id: -1" + _eol, true);
			}
		}

		public void PreviousFrame()
		{
			_speedIndex = 7;
			// Steps one frame back and leaves the ladder at still (index 7).
			_asyncClient.EnqueueCommand("jog: timecode: -00:00:00:01" + _eol, true);
		}

		public void NextFrame()
		{
			_speedIndex = 7;
			// Steps one frame forward and leaves the ladder at still (index 7).
			_asyncClient.EnqueueCommand("jog: timecode: +00:00:00:01" + _eol, true);
		}

		public void GotoClipTimecode(string timecode)
		{
			_asyncClient.EnqueueCommand("goto: timecode: " + timecode + _eol, true);
		}

		public void GotoTimelineFrame(int frame)
		{
			_asyncClient.EnqueueCommand("goto: timeline: " + frame.ToString() + _eol, true);
		}

		public void GotoClip(int clipId)
		{
			_asyncClient.EnqueueCommand("goto: clip id: " + clipId.ToString() + _eol, true);
		}

		public void FastBackward()
		{
			// At index 0 the index stays put and -1600 is sent again.
			if (_speedIndex > 0) {
				_speedIndex--;
			}
			SetSpeed(SpeedStepValues[_speedIndex]);
		}

		public void FastForward()
		{
			// At index 14 the index stays put and 1600 is sent again.
			if (_speedIndex < SpeedStepValues.Length - 1) {
				_speedIndex++;
			}
			SetSpeed(SpeedStepValues[_speedIndex]);
		}

		public void SetPlayMode(bool playSingleClip, bool loop)
		{
			// The bools are lowercased, so SetPlayMode(true, false) sends "play: single clip: true
			// loop: false".
			_asyncClient.EnqueueCommand("play: single clip: " + playSingleClip.ToString().ToLowerInvariant() + " loop: " + (loop).ToString().ToLowerInvariant() + _eol, true);
		}

		public void SetPlayRangeTimecode(bool playrangeEnable, string timecodeIn, string timecodeOut)
		{
			if (playrangeEnable)
			{
				// The in and out strings are sent verbatim; disabling sends a clear instead.
				_asyncClient.EnqueueCommand("playrange set: in: " + timecodeIn + " out: " + timecodeOut + _eol, false);
			}
			else
			{
				{
					_asyncClient.EnqueueCommand("playrange clear" + _eol, false);
				}
			}
		}

		public void GetTimeline()
		{
			// The reply is parsed by ParseTimeline, which expects each clip line to hold an id,
			// then start, duration, in, out and name.
			_asyncClient.EnqueueCommand("clips get: version: 2" + _eol, true);
		}

		public async void AddClipToTimeline(int clipIndex)
		{
			// ClipList here is the disk clip list, and clipIndex is a 0-based index into it.
			string cmd = "clips add: name: " + ClipList[clipIndex].Name + _eol; // clip add is not supported in older firmware
			_asyncClient.EnqueueCommand(cmd, true);
			// After the 100 ms pause, the timeline is reread and playback goes to the id of the
			// last disk-list entry.
			await WaitTimelineUpdate(ClipList.Last().ClipId);
		}

		public async void AddAllClipsToTimeline()
		{
			string cmd = string.Empty;
			foreach (ClipInfoData clipData in ClipList)
			{
				// All add lines go out in one enqueue. The ClipList.Last() call that follows
				// requires at least one clip.
				cmd += "clips add: name: " + clipData.Name + _eol; // clip add is not supported in older firmware
			}
			_asyncClient.EnqueueCommand(cmd, true);

			await WaitTimelineUpdate(ClipList.Last().ClipId);
		}

		public async void ClearTimeline()
		{
			string cmd = "clips clear" + _eol;
			_asyncClient.EnqueueCommand(cmd, true);
			// Id 0 adds no goto, so only the timeline is reread.
			await WaitTimelineUpdate(0);
		}

		public async Task<bool> WaitTimelineUpdate(int clipSelectedId) 
		{			
			// The only pacing is this fixed delay; no reply is awaited, and the result is always
			// true.
			await Task.Delay(100);
			string cmd = "clips get: version: 2" + _eol;
			if (clipSelectedId > 0)
			{
				cmd += "goto: clip id: " + clipSelectedId.ToString() + _eol;
			}
			_asyncClient.EnqueueCommand(cmd, true);
			return true;
		}

		public void SetClipIn(string timecodeIn)
		{
			// Needs a non-empty timeline and a selected clip.
			if (Timeline.ClipList.Count < 1 || TransportInfo.ClipId < 1) {
				return;
			}
			// TransportInfo.ClipId is 1-based while the timeline list is 0-based. An id of 0 means
			// no clip is selected, and nothing is set.
			int clipIndex = TransportInfo.ClipId - 1;
			HyperdeckRemote.TimelineData.ClipData  clip = Timeline.ClipList[clipIndex];
			// All three timecodes are converted to seconds at the current video standard's frame
			// rate, so the window is start to start+duration.
			float timecodeStart = VideoUtilities.Timecode.TimecodeToSeconds(clip.StartTimecode, CurrentVideoStandard.Framerate) ;
			float timecodeDuration = VideoUtilities.Timecode.TimecodeToSeconds(clip.DurationTimecode, CurrentVideoStandard.Framerate);
			float timecodeEnd = timecodeStart + timecodeDuration;
			float timecodeInSeconds = VideoUtilities.Timecode.TimecodeToSeconds(timecodeIn, CurrentVideoStandard.Framerate);
			// The comparisons are strict, so an In equal to the clip start or to its end is
			// rejected and InTimecode is kept.
			if (timecodeInSeconds > timecodeStart && timecodeInSeconds < timecodeEnd)
			{
				clip.InTimecode = timecodeIn;
				// Needed because clip is a copy of the struct.
				Timeline.ClipList[clipIndex] = clip;
			}
			// Runs even when the value was rejected, so the whole timeline is resent either way.
			UpdateTimeline();
		}

		public void SetClipOut(string timecodeOut)
		{
			if (Timeline.ClipList.Count < 1 || TransportInfo.ClipId < 1)
			{
				return;
			}
			int clipIndex = TransportInfo.ClipId - 1;
			HyperdeckRemote.TimelineData.ClipData clip = Timeline.ClipList[clipIndex];
			float timecodeStart = VideoUtilities.Timecode.TimecodeToSeconds(clip.StartTimecode, CurrentVideoStandard.Framerate);
			float timecodeDuration = VideoUtilities.Timecode.TimecodeToSeconds(clip.DurationTimecode, CurrentVideoStandard.Framerate);
			float timecodeEnd = timecodeStart + timecodeDuration;
			float timecodeOutSeconds = VideoUtilities.Timecode.TimecodeToSeconds(timecodeOut, CurrentVideoStandard.Framerate);
			// Same window test as SetClipIn; an Out exactly at the start or the end is rejected.
			if (timecodeOutSeconds > timecodeStart && timecodeOutSeconds < timecodeEnd)
			{
				clip.OutTimecode = timecodeOut;
				Timeline.ClipList[clipIndex] = clip;
			}
			UpdateTimeline();
		}

		public void ClearClipIn()
		{
			if (Timeline.ClipList.Count < 1 || TransportInfo.ClipId < 1)
			{
				return;
			}
			int timelineClipIndex = TransportInfo.ClipId - 1;
			// In is reset only when the selected timeline clip's name also appears in the disk
			// clip list; otherwise nothing is changed or sent.
			if (ClipList.FindIndex(clipInfo => clipInfo.Name == Timeline.ClipList[timelineClipIndex].Name) > -1)
			{
				HyperdeckRemote.TimelineData.ClipData clip = Timeline.ClipList[timelineClipIndex];
				// Clearing means moving In back to the clip's start.
				clip.InTimecode = clip.StartTimecode;
				Timeline.ClipList[timelineClipIndex] = clip;
				UpdateTimeline();
			}
		}

		public void ClearClipOut()
		{
			if (Timeline.ClipList.Count < 1 || TransportInfo.ClipId < 1)
			{
				return;
			}
			int timelineClipIndex = TransportInfo.ClipId - 1;
			if (ClipList.FindIndex(clipInfo => clipInfo.Name == Timeline.ClipList[timelineClipIndex].Name) > -1)
			{
				HyperdeckRemote.TimelineData.ClipData clip = Timeline.ClipList[timelineClipIndex];
				// Out becomes start + duration, summed by TimecodeSum at the current frame rate.
				string outTimecode = VideoUtilities.Timecode.TimecodeSum(clip.StartTimecode, clip.DurationTimecode, CurrentVideoStandard.Framerate);
				clip.OutTimecode = outTimecode;
				Timeline.ClipList[timelineClipIndex] = clip;
				UpdateTimeline();
			}
		}

		public void MoveUpTimelineClip(int clipIndex)
		{
			if (Timeline.ClipList.Count > 0 && clipIndex > 0)
			{
				// Inserts a copy and then removes the original. For [A,B,C] with index 2, the
				// insert gives [A,C,B,C] and RemoveAt(3) gives [A,C,B].
				Timeline.ClipList.Insert(clipIndex - 1, Timeline.ClipList[clipIndex]);
				Timeline.ClipList.RemoveAt(clipIndex + 1);
				UpdateTimeline();
			}
		}

		public void MoveDownTimelineClip(int clipIndex)
		{
			if (Timeline.ClipList.Count > 0 && clipIndex < Timeline.ClipList.Count - 1)
			{
				// For [A,B,C] with index 0, the insert gives [A,B,A,C] and RemoveAt(0) gives
				// [B,A,C].
				Timeline.ClipList.Insert(clipIndex + 2, Timeline.ClipList[clipIndex]);
				Timeline.ClipList.RemoveAt(clipIndex);
				UpdateTimeline();
			}
		}

		public void RemoveTimelineClip(int clipIndex)
		{
			// clipIndex must lie within the list, or RemoveAt throws ArgumentOutOfRangeException.
			Timeline.ClipList.RemoveAt(clipIndex);
			UpdateTimeline();
		}

		/// <summary>
		/// The whole timeline is rebuilt on the device with a clear followed by one add per clip
		/// carrying its In/Out. It is sent when the selected clip is in the timeline or no clip is selected.
		/// </summary>
		public async void UpdateTimeline()
		{
			// With an empty timeline, nothing is sent.
			if (Timeline.ClipList.Count < 1) 
			{
				return;
			}
			int clipId = TransportInfo.ClipId;
			// With no clip selected, clipIndex is -1, which passes the check below.
			int clipIndex = clipId - 1;
			if (clipIndex < Timeline.ClipList.Count) 
			{
				string timelineCmd = "clips clear" + _eol;
				for (int i = 0; i < Timeline.ClipList.Count; i++)
					{
					string timecodeOut = VideoUtilities.Timecode.TimecodeSum(Timeline.ClipList[i].StartTimecode, Timeline.ClipList[i].DurationTimecode, CurrentVideoStandard.Framerate); 
					// Each clip is re-added with its stored In and Out. With two clips, the
					// command is one clear line followed by two add lines, all in one enqueue.
					timelineCmd += "clips add: in: " + Timeline.ClipList[i].InTimecode + " out: " + Timeline.ClipList[i].OutTimecode + " name: " +  Timeline.ClipList[i].Name + _eol;
					}
				_asyncClient.EnqueueCommand(timelineCmd, true);
				// With no clip selected (id 0), the first clip of the new timeline is selected.
				if (TransportInfo.ClipId == 0)
				{
				clipId = Timeline.ClipList.First().Id;
				}
				// After 100 ms, rereads the timeline and goes to clipId.
				await WaitTimelineUpdate(clipId);
			}
		}

		// Configuration get & set functions
		public void GetConfiguration()
		{
			// The reply is parsed by ParseConfiguration.
			_asyncClient.EnqueueCommand("configuration" + _eol, false);
		}

		public void SetAudioInput(int audioInputIndex)
		{
			// The audio input, video input, file format and codec setters append a configuration
			// query, so the reply refreshes Configuration.
			string cmd = "configuration: audio input: " + AudioInput[audioInputIndex] + _eol + "configuration" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetVideoInput(int videoInputIndex)
		{
			string cmd = "configuration: video input: " + VideoInput[videoInputIndex] + _eol + "configuration" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetFileformat(int fileFormatIndex)
		{
			string cmd = "configuration: file format: " + FileFormat[fileFormatIndex] + _eol + "configuration" + _eol; // must restart for change to take effect
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetAudioCodec(int audioCodecIndex)
		{
			string cmd = "configuration: audio codec: " + AudioCodec[audioCodecIndex] + _eol + "configuration" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetTimecodeInput(int timecodeInputIndex)
		{
			// No query is appended. Configuration refreshes only through a configuration
			// notification or GetConfiguration.
			string cmd = "configuration: timecode input: " + TimecodeInput[timecodeInputIndex] + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetTimecodePreset(string timecodePreset)
		{
			string cmd = "configuration: timecode preset: " + timecodePreset + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetAudioInputChannels(int audioInputChannelsIndex)
		{
			string cmd = "configuration: audio input channels: " + AudioInputChannels[audioInputChannelsIndex] + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetRecordTrigger(int recordTriggerIndex)
		{
			string cmd = "configuration: record trigger: " + RecordTrigger[recordTriggerIndex] + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetRecordPrefix(string recordPrefix)
		{
			string cmd = "configuration: record prefix: " + recordPrefix + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		public void SetAppendTimestamp(bool enable)
		{
			// ToLower turns the bool into "true" or "false".
			string cmd = "configuration: append timestamp: " + enable.ToString().ToLower() + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		// notify
		public void GetNotify()
		{
			_asyncClient.EnqueueCommand("notify" + _eol, false);
		}

		public void SetNotify(bool transportNotify, bool slotNotify, bool remoteNotify, bool configurationNotify, bool droppedFrames)
		{
			// One subscription per line; the final bare "notify" queries the resulting settings,
			// and the reply is appended to Message.
			string cmd = "notify: transport: " + transportNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: slot: " + slotNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: remote: " + remoteNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: configuration: " + configurationNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: dropped frames: " + droppedFrames.ToString().ToLowerInvariant() + _eol;
			cmd += "notify" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		// remote - remote control does not disable the function of the front panel
		public void GetRemote()
		{
			_asyncClient.EnqueueCommand("remote" + _eol, false);
		}

		public void SetRemote(bool remoteEnable, bool remoteOverride)
		{
			string cmd = "remote: enable:" + remoteEnable.ToString().ToLowerInvariant() + _eol;
			cmd += "remote: override:" + remoteOverride.ToString().ToLowerInvariant() + _eol;
			// The trailing "remote" query's reply is appended to Message.
			cmd += "remote" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		// slot - select a single disk
		public async void SetSlot(int slotId)
		{
			// All three lines go in one enqueue. Then WaitTimelineUpdate(1) rereads the timeline
			// and goes to clip 1.
			string cmd = "slot select: slot id: " + slotId.ToString() + _eol + "slot info" + _eol + "disk list" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
			await WaitTimelineUpdate(1);
		}

		public void GetSlotInfo()
		{
			_asyncClient.EnqueueCommand("slot info" + _eol, false);
		}

		public void GetClipList()
		{
			_asyncClient.EnqueueCommand("disk list" + _eol, false);
		}

		public void GetSlotInfo(int slotIndex)
		{
			// slotIndex is 0-based while the device id is 1-based, so 0 sends "slot info: 1".
			_asyncClient.EnqueueCommand("slot info: " + (slotIndex + 1).ToString() + _eol, false);
		}
		public void FormatDiskPrepare(int slotIndex, int filesystemFormatIndex)
		{
			// With slotIndex 1 and format index 0, this sends "format: slot id: 2 prepare:exFAT".
			// ProcessLine stores the token from the reply in DiskFormatToken.
			_asyncClient.EnqueueCommand("format: slot id: " + (slotIndex + 1).ToString() + " prepare:" + FilesystemFormat[filesystemFormatIndex] + _eol, false);
		}

		/// <summary>
		/// Sends back the token stored from the last format-ready reply, so it belongs after the
		/// DiskFormatToken event that FormatDiskPrepare leads to.
		/// </summary>
		public void FormatDiskConfirm()
		{
			//sending this command while formatting is in progress will cancel the format.
			_asyncClient.EnqueueCommand("format: confirm: " + DiskFormatToken + _eol, false);
		}

		public void GetCommands()
		{ 
		// The reply block is appended to Message by ProcessLine.
		_asyncClient.EnqueueCommand("help " + _eol,false);
		}

		public void Identify()
		{ 
			_asyncClient.EnqueueCommand("identify: enable:true" + _eol,false);
		}

		public void SendCommand(string command)
		{
			// Adds only the terminator. Replies go through ProcessLine like any other reply.
			_asyncClient.EnqueueCommand(command + _eol, false);
		}
		#endregion

		#region Helper functions
		
		/// <summary>
		/// Runs for each connection-info block. It sends notify subscriptions, remote settings,
		/// then state queries in one enqueue, so configuration, slot info, disk list and timeline
		/// are refreshed in that order.
		/// </summary>
		private void Initialize(bool transportNotify, bool slotNotify, bool remoteNotify, bool configurationNotify, bool droppedFrames, bool remoteEnable, bool remoteOverride)
		{
			string cmd = "notify: transport:" + transportNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: slot: " + slotNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: remote: " + remoteNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: configuration: " + configurationNotify.ToString().ToLowerInvariant() + _eol;
			cmd += "notify: dropped frames: " + droppedFrames.ToString().ToLowerInvariant() + _eol;
			cmd += "notify" + _eol;
			cmd += "remote: enable: " + remoteEnable.ToString().ToLowerInvariant() + _eol;
			cmd += "remote: override: " + remoteOverride.ToString().ToLowerInvariant() + _eol;
			cmd += "remote" + _eol;
			cmd += "configuration" + _eol;
			cmd += "slot info" + _eol;
			cmd += "disk list" + _eol;
			cmd += "clips get: version: 2" + _eol;
			_asyncClient.EnqueueCommand(cmd, false);
		}

		/// <summary>
		/// Handles only socket errors and disconnects. Reaching Connected depends on the device's
		/// connection-info block, not on this handler.
		/// </summary>
		public void OnAsyncClientEvent(object sender, SocketUtilities.AsyncClient.AsyncClientEventArgs args)
		{
			switch (args.AsyncClientEventType)
			{
				case SocketUtilities.AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.Error:
					// Appending raises the Error event with the accumulated text.
					LastError += "Socket error: " + args.Message;
					break;
				case SocketUtilities.AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.ConnectionChangeState:
					if (_asyncClient.ConnectionState == SocketUtilities.AsyncClient.ConnectionStates.Disconnected)
					{

						ConnectionState = HyperdeckRemote.ConnectionStates.Disconnected;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Classifies each received line. It expects each line to end with _eol, and buffered lines
		/// keep their terminators for the parsers.
		/// </summary>
		public void ProcessLine(string line)
		{
			try
			{
				// A line starting with 1 and two digits (100–199) is an error reply. It is
				// reported whole and never added to _dataBlock.
				if (Regex.IsMatch(line, @"\A1[0-9][0-9].*" + _eol))
				{
					// error
					if (line.IndexOf("107 timeline empty") == 0)
					{
						// Replaces Timeline with an empty one, raising the Timeline event, before
						// the error text is recorded.
						Timeline = new TimelineData
						{
							ClipCount = 0,
							ClipList = new List<TimelineData.ClipData>()
						};
					}
					LastError += "Hyperdeck error: " + line;
				}
				else if (line.IndexOf("200 ok") == 0)
				{
					// confirmation
					Message += "Hyperdeck response: " + line;
				}
				else if (line.IndexOf(_eol) == 0)
				{
					// got termination string - process data transmitted in two blocks: the header and termination string followed by the data and termination string
					if (_dataBlock.IndexOf("201 help:") == 0)
					{
						// A blank line ends the buffered block, and its leading header picks the
						// handler. A block with an unlisted header stays in _dataBlock, and later
						// lines are appended to it.
						Message += "Hyperdeck: " + _dataBlock;
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("202 slot info:") == 0)
					{
						// Both this query reply and the 502 notification below go to
						// ParseSlotInfo.
						ParseSlotInfo(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("205 clips info:") == 0)
					{
						ParseTimeline(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("206 disk list:") == 0)
					{
						ParseDiskList(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("208 transport info:") == 0)
					{
						ParseTransportInfo(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("209 notify:") == 0)
					{
						Message += " Hyperdeck: " + _dataBlock;
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("210 remote info:") == 0)
					{
						Message += " Hyperdeck: " + _dataBlock;
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("211 configuration:") == 0)
					{
						ParseConfiguration(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("216 format ready:") == 0)
					{
						string search = "216 format ready:";
						// The token is the whole line after the header. In "216 format
						// ready:\r\n<token>\r\n", i lands after the header and its CRLF, and j at
						// the next CRLF.
						int i = _dataBlock.IndexOf(search) + search.Length + _eol.Length;
						int j = _dataBlock.IndexOf(_eol, i);
						DiskFormatToken = _dataBlock.Substring(i, j - i);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("500 connection info:") == 0)
					{
						// The check avoids raising ConnectionStateChanged again when already
						// connected.
						if (this.ConnectionState != HyperdeckRemote.ConnectionStates.Connected ) {
							this.ConnectionState = HyperdeckRemote.ConnectionStates.Connected;
						}
						DeviceInfoData deviceInfo;
						deviceInfo.ProtocolVersion = ParseParameterValue(_dataBlock, "protocol version:");
						deviceInfo.Model = ParseParameterValue(_dataBlock, "model:");
						DeviceInfo = deviceInfo;
						// Enables every notification and remote option, then requests the full
						// state.
						Initialize(true, true, true, true, true, true, true);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("502 slot info:") == 0)
					{
						ParseSlotInfo(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("508 transport info:") == 0)
					{
						ParseTransportInfo(_dataBlock);
						// The resend happens once per Record, because the flag is cleared on the
						// first "preview" report.
						if (_recording && TransportInfo.Status == "preview") {
							UpdateTimeline();
							_recording = false;
						}
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("510 remote info:") == 0)
					{
						Message += "Hyperdeck: " + _dataBlock;
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("511 configuration:") == 0)
					{
						ParseConfiguration(_dataBlock);
						_dataBlock = string.Empty;
					}
					else if (_dataBlock.IndexOf("512 dropped frames:") == 0)
					{
						int droppedFrames;
						// The key spans the header line and the next line's label, so the value is
						// read from the second line. A failed parse yields 0.
						int.TryParse(ParseParameterValue(_dataBlock, "512 dropped frames:\r\ndropped frames:"), out droppedFrames);
						DroppedFrames = droppedFrames;
						_dataBlock = string.Empty;
					}
				}
				else
				{
					// save the data
					_dataBlock += line;
				}
			}
			catch (Exception e)
			{
				// On an exception, _dataBlock is left as it is and its text is copied into
				// LastError.
				LastError += "Hyperdeck Remote error: ProcessLine - " + e.Message + "_dataBlock" + _dataBlock;
			}
		}

		/// <summary>
		/// Builds a new TimelineData from a clips block and assigns Timeline only if every line
		/// parses and the count matches. Any early return or exception leaves Timeline unchanged.
		/// </summary>
		private void ParseTimeline(string command)
		{
			HyperdeckRemote.TimelineData.ClipData clip;
			try
			{
				HyperdeckRemote.TimelineData tempTimeline = new TimelineData();
				tempTimeline.ClipList = new List<TimelineData.ClipData>();

				// A missing or non-numeric clip count leaves Timeline unchanged.
				if (!int.TryParse(ParseParameterValue(command, "clip count:"),  out tempTimeline.ClipCount)) {
					return;
				}

				int i = command.IndexOf("clip count:");
				if (i < 0)
				{
					return;
				}
				// Moves i to the first clip line after the count line.
				i = command.IndexOf(_eol, i) + _eol.Length;
				// Loops while another terminator lies ahead of i.
				while (command.IndexOf(_eol, i) > 0)
				{
					int colon = command.IndexOf(":", i);
					if (colon < 0)
					{
						return;
					}
					// After the first clip line, i sits on the LF of the previous terminator,
					// which int.TryParse accepts as leading white space.
					int.TryParse(command.Substring(i, colon - i), out clip.Id);
					// Skips the colon and the space after it.
					i = colon + 2;
					int startEnd = command.IndexOf(" ", i);
					if (startEnd < 0)
					{ 
						return; 
					}
					// Fields are separated by single spaces. The name runs to the end of the line,
					// so it may contain spaces.
					clip.StartTimecode = command.Substring(i, startEnd - i);
					i = startEnd + 1;
					int durationEnd = command.IndexOf(" ", i);
					if (durationEnd < 0) { 
						return; 
					}
					clip.DurationTimecode = command.Substring(i, durationEnd - i);
					i = durationEnd + 1;
					int inEnd = command.IndexOf(" ", i);
					if (inEnd < 0) 
					{ 
						return;
					}
					clip.InTimecode = command.Substring(i, inEnd - i);
					i = inEnd + 1;
					int outEnd = command.IndexOf(" ", i);
					if (outEnd < 0)
					{ 
						return; 
					}
					clip.OutTimecode = command.Substring(i, outEnd - i);
					i = outEnd + 1;
					int nameEnd = command.IndexOf(_eol, i);
					if (nameEnd < 0)
					{
						return;
					}
					clip.Name = command.Substring(i, nameEnd - i);
					// Moves past the CR only; the LF becomes leading white space of the next id.
					i = nameEnd + 1;
					tempTimeline.ClipList.Add(clip);
				}
				// If the block says clip count 3 but only two lines parsed, the timeline is
				// requested again and Timeline is left unchanged.
				if (tempTimeline.ClipList.Count == tempTimeline.ClipCount)
				{
					Timeline = tempTimeline;
				}
				else 
				{
					GetTimeline();
				}
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseTimeline -" + e.Message;
			}
		}

		/// <summary>
		/// Rebuilds ClipList from a disk-list block. ClipList is replaced only when every non-empty
		/// line parses.
		/// </summary>
		private void ParseDiskList(string command)
		{
			try
			{
				// Clip lines start on the line after the one containing "slot id:".
				int i = command.IndexOf("slot id:");
				if (i > -1)
				{
					List<HyperdeckRemote.ClipInfoData> tempClipList = new List<ClipInfoData>();
					i = command.IndexOf(_eol, i) + _eol.Length;

					while (command.IndexOf(_eol, i) > 0)
					{
						int lineEnd = command.IndexOf(_eol, i);
						// Lines of at most one character, such as a leftover LF, are skipped.
						if ((lineEnd - i) > 1)
						{
							HyperdeckRemote.ClipInfoData clipData = new ClipInfoData();
							int colon = command.IndexOf(":", i);
							if (colon < 0)
							{
								return;
							}
							// int.Parse throws on a non-numeric id; the catch below then leaves
							// ClipList unchanged.
							clipData.ClipId = int.Parse(command.Substring(i, colon - i));
							int nameStart = colon + 2;
							// The name ends at the first space after the first '.'. For "3: My
							// clip.mov ProRes 1080p25 00:01:00:00", Name is "My clip.mov",
							// FileFormat "ProRes", VideoFormat "1080p25" and Duration
							// "00:01:00:00". A line with no '.' throws here and is caught.
							int nameEnd = command.IndexOf(".", nameStart);
							nameEnd = command.IndexOf(" ", nameEnd);
							if (nameEnd < 0)
							{
								return;
							}
							clipData.Name = command.Substring(nameStart, nameEnd - nameStart);
							int formatStart = nameEnd + 1;
							int formatEnd = command.IndexOf(" ", formatStart);
							if (formatEnd < 0)
							{
								return;
							}
							clipData.FileFormat = command.Substring(formatStart, formatEnd - formatStart);
							int videoFormatStart = formatEnd + 1;
							int videoFormatEnd = command.IndexOf(" ", videoFormatStart);
							if (videoFormatEnd < 0)
							{
								return;
							}
							clipData.VideoFormat = command.Substring(videoFormatStart, videoFormatEnd - videoFormatStart);
							int durationStart = videoFormatEnd + 1;
							int durationEnd = command.IndexOf(_eol, durationStart);
							if (durationEnd < 0)
							{
								return;
							}
							clipData.Duration = command.Substring(durationStart, durationEnd - durationStart);
							tempClipList.Add(clipData);
						}
						i = lineEnd + 1;
					}
					// Raises ClipList; early returns skip this, so the old list and no event
					// remain.
					ClipList = tempClipList;
				}
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseDiskList - " + e.Message + "\n\n" + command;
			}
		}

		/// <summary>
		/// Merges a transport block into TransportInfo. Fields missing from the block keep their
		/// previous values, so partial notifications update only what they report.
		/// </summary>
		private void ParseTransportInfo(string command)
		{
			try
			{
				HyperdeckRemote.TransportInfoData transportInfo;

				// fill in default values
				transportInfo.Status = TransportInfo.Status;
				transportInfo.Speed = TransportInfo.Speed;
				transportInfo.SlotId = TransportInfo.SlotId;
				transportInfo.ClipId = TransportInfo.ClipId;
				transportInfo.SingleClip = TransportInfo.SingleClip;
				transportInfo.DisplayTimecode = TransportInfo.DisplayTimecode;
				transportInfo.Timecode = TransportInfo.Timecode;
				transportInfo.VideoFormat = TransportInfo.VideoFormat;
				transportInfo.Loop = TransportInfo.Loop;

				// overwrite if present in block
				string search = "status:";
				// The check uses > 0 because position 0 holds the header. ParseParameterValue
				// reads the first occurrence.
				if (command.IndexOf(search) > 0)
				{
					transportInfo.Status = ParseParameterValue(command, search);
				}
				search = "speed:";
				if (command.IndexOf(search) > 0)
				{
					int.TryParse(ParseParameterValue(command, search), out transportInfo.Speed);
				}
				search = "slot id:";
				if (command.IndexOf(search) > 0)
				{
					int.TryParse(ParseParameterValue(command, search), out transportInfo.SlotId);
				}
				search = "clip id:";
				if (command.IndexOf(search) > 0)
				{
					int.TryParse(ParseParameterValue(command, search), out transportInfo.ClipId);
				}
				search = "single clip:";
				if (command.IndexOf(search) > 0)
				{
					bool.TryParse(ParseParameterValue(command, search), out transportInfo.SingleClip);
				}
				search = "display timecode:";
				if (command.IndexOf(search) > 0)
				{
					transportInfo.DisplayTimecode = ParseParameterValue(command, search);
				}
				// "timecode:" also occurs inside "display timecode:", so it is looked up at the
				// start of its own line.
				search = _eol + "timecode:";
				if (command.IndexOf(search) > 0)
				{
					transportInfo.Timecode = ParseParameterValue(command, search);
				}
				search = "video format:";
				if (command.IndexOf(search) > 0)
				{
					transportInfo.VideoFormat = ParseParameterValue(command, search);
				}
				search = "loop:";
				if (command.IndexOf(search) > 0)
				{
					bool.TryParse(ParseParameterValue(command, search), out transportInfo.Loop);
				}

				// Derived from the merged format, so a block without a video format reuses the
				// previous standard.
				CurrentVideoStandard = VideoUtilities.VideoStandards.VideoStandard.Parse(transportInfo.VideoFormat);
				TransportInfo = transportInfo;
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseTransportInfo - " + e.Message;
			}
		}

		/// <summary>
		/// Merges a configuration block field by field, as ParseTransportInfo does, then assigns
		/// Configuration once, which raises a single Configuration event.
		/// </summary>
		private void ParseConfiguration(string command)
		{
			try
			{
				HyperdeckRemote.ConfigurationData configuration;

				// fill in default values
				configuration.AudioInput = Configuration.AudioInput;
				configuration.VideoInput = Configuration.VideoInput;
				configuration.FileFormat = Configuration.FileFormat;
				configuration.AudioCodec = Configuration.AudioCodec;
				configuration.TimecodeInput = Configuration.TimecodeInput;
				configuration.TimecodePreset = Configuration.TimecodePreset;
				configuration.AudioInputChannels = Configuration.AudioInputChannels;
				configuration.RecordTrigger = Configuration.RecordTrigger;
				configuration.RecordPrefix = Configuration.RecordPrefix;
				configuration.AppendTimestamp = Configuration.AppendTimestamp;

				// overwrite if present in block
				string search = "audio input:";
				if (command.IndexOf(search) > 0)
				{
					configuration.AudioInput = ParseParameterValue(command, search);
				}
				search = "video input:";
				if (command.IndexOf(search) > 0)
				{
					configuration.VideoInput = ParseParameterValue(command, search);
				}
				search = "file format:";
				if (command.IndexOf(search) > 0)
				{
					configuration.FileFormat = ParseParameterValue(command, search);
				}
				search = "audio codec:";
				if (command.IndexOf(search) > 0)
				{
					configuration.AudioCodec = ParseParameterValue(command, search);
				}
				search = "timecode input:";
				if (command.IndexOf(search) > 0)
				{
					configuration.TimecodeInput = ParseParameterValue(command, search);
				}
				search = "timecode preset:";
				if (command.IndexOf(search) > 0)
				{
					configuration.TimecodePreset = ParseParameterValue(command, search);
				}
				search = "audio input channels:";
				if (command.IndexOf(search) > 0)
				{
					configuration.AudioInputChannels = ParseParameterValue(command, search);
				}
				search = "record trigger:";
				if (command.IndexOf(search) > 0)
				{
					configuration.RecordTrigger = ParseParameterValue(command, search);
				}
				search = "record prefix:";
				if (command.IndexOf(search) > 0)
				{
					configuration.RecordPrefix = ParseParameterValue(command, search);
				}
				search = "append timestamp:";
				if (command.IndexOf(search) > 0)
				{
					bool appendTimestamp;
					// A failed parse gives false.
					bool.TryParse(ParseParameterValue(command, search), out appendTimestamp);
					configuration.AppendTimestamp = appendTimestamp;
				}
				Configuration = configuration;
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseConfiguration - " + e.Message;
			}
		}

		/// <summary>
		/// Merges a slot-info block over the previous SlotInfo; fields not present keep their
		/// values.
		/// </summary>
		private void ParseSlotInfo(string command)
		{
			try
			{
				HyperdeckRemote.SlotInfoData slotData;

				// fill in default values
				slotData.SlotId = SlotInfo.SlotId;
				slotData.Status = SlotInfo.Status;
				slotData.VolumeName = SlotInfo.VolumeName;
				slotData.RecordingTime = SlotInfo.RecordingTime;
				slotData.VideoFormat = SlotInfo.VideoFormat;

				// overwrite if present in block
				string search = "slot id:";
				if (command.IndexOf(search) > 0)
				{
					int.TryParse(ParseParameterValue(command, search), out slotData.SlotId);
				}
				search = "status:";
				if (command.IndexOf(search) > 0)
				{
					slotData.Status = (ParseParameterValue(command, search));
				}
				search = "volume name:";
				if (command.IndexOf(search) > 0)
				{
					slotData.VolumeName = ParseParameterValue(command, search);
				}
				search = "recording time:";
				if (command.IndexOf(search) > 0)
				{
					slotData.RecordingTime = ParseParameterValue(command, search);
				}
				search = "video format:";
				if (command.IndexOf(search) > 0)
				{
					slotData.VideoFormat = ParseParameterValue(command, search);
				}
				SlotInfo = slotData;
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseSlotInfo - " + e.Message;
			}
		}

		/// <summary>
		/// Returns the rest of the line after the first occurrence of parameter, or an empty string
		/// when it is absent, has an empty value, or has no terminator after it.
		/// </summary>
		private string ParseParameterValue(string command, string parameter)
		{
			try
			{
				if (command.IndexOf(parameter) < 0)
				{
					return string.Empty;
				}
				// The +1 skips the space after the colon. For "speed: 100\r\n", i lands on "1" and
				// the length runs to the CR, giving "100".
				int i = command.IndexOf(parameter) + parameter.Length + 1;
				int valueLen = 0;
				string returnValue = string.Empty;
				if (i > 0)
				{
					valueLen = command.IndexOf(_eol, i) - i;
					// With no terminator after i, IndexOf gives -1, the length is negative, and an
					// empty string is returned.
					if (valueLen > 0)
					{
						returnValue = command.Substring(i, valueLen);
					}
				}
				return returnValue;
			}
			catch (Exception e)
			{
				LastError += "Hyperdeck Remote error: ParseParameterValue - " + e.Message;
				return string.Empty;
			}
		}
		#endregion

	}
	#endregion
}
