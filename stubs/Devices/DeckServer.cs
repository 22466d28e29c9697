// Stand-in for the network disk recorder (HyperDeck protocol, port 9993, CRLF lines), written for
// this project from what BmdUtilities/HyperdeckRemote.cs sends and how its ProcessLine parses the
// replies. Every clip is 1080p25; timecodes are HH:MM:SS:FF at 25 fps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Devices
{
    /// <summary>
    /// Simulates a deck in memory, with no media behind it. The slots hold clip records made of a
    /// name, a start frame and a frame count. Recording and playback only move a frame counter.
    /// Each command line first runs Advance to catch the play clock up with the Stopwatch, then
    /// gets its reply from Handle. After that reply, a 508 transport block goes to subscribers if
    /// the transport state changed, and any other queued 5xx blocks are flushed to their
    /// subscribers.
    /// </summary>
    public class DeckClip
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FileFormat { get; set; }
        public string VideoFormat { get; set; }
        public string StartTimecode { get; set; }
        public string DurationTimecode { get; set; }
    }

    public class DeckTimelineClip
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string StartTimecode { get; set; }
        public string DurationTimecode { get; set; }
        public string InTimecode { get; set; }
        public string OutTimecode { get; set; }
    }

    public class DeckServer : LineServer
    {
        public const int Fps = 25;
        public const string VideoFormat = "1080p25";
        private const string Eol = "\r\n";
        private static readonly string[] _notifyKeys = { "transport", "slot", "remote", "configuration", "dropped frames" };
        private static readonly string[] _configKeys = { "audio input", "audio input channels", "video input", "file format", "audio codec", "timecode input", "timecode preset", "record trigger", "record prefix", "append timestamp" };

        private class Clip { public int Id; public string Name; public string FileFormat; public int Start; public int Duration; }
        private class Entry { public Clip Clip; public int In; public int Out; }
        private class Slot { public List<Clip> Clips = new List<Clip>(); public string Volume; }

        private readonly Dictionary<int, Slot> _slots = new Dictionary<int, Slot>();
        private readonly List<Entry> _timeline = new List<Entry>();
        private readonly Dictionary<string, string> _config = new Dictionary<string, string>();
        private int _slotId = 1;
        private int _clipIndex = -1;
        private double _position;
        private long _lastTick = Stopwatch.GetTimestamp();
        private string _status = "preview";
        private int _speed;
        private bool _singleClip;
        private bool _loop;
        private bool _recording;
        private string _recordName;
        private int _recordStart;
        private long _recordTick;
        private bool _remoteEnabled;
        private bool _remoteOverride;
        private string _formatToken;
        private int _formatSlot;
        private readonly List<KeyValuePair<string, string>> _notifications = new List<KeyValuePair<string, string>>();

        public DeckServer() : base("deck")
        {
            _slots[1] = new Slot { Volume = "Media 1" };
            _slots[2] = new Slot { Volume = "Media 2" };
            AddClip(1, "Opening.mov", "10:00:00:00", "00:00:20:00");
            AddClip(1, "Interview A.mov", "11:00:00:00", "00:01:00:00");
            AddClip(1, "Closing.mov", "12:00:00:00", "00:00:10:00");
            AddClip(2, "B-Roll.mov", "01:00:00:00", "00:00:30:00");
            string[] values = { "embedded", "2", "SDI", "QuickTimeProRes", "PCM", "preset", "00:00:00:00", "none", "Clip", "false" };
            for (int i = 0; i < _configKeys.Length; i++)
            {
                _config[_configKeys[i]] = values[i];
            }
            LoadSlotTimeline();
        }

        public string Model { get; set; } = "HyperDeck Stand-in";
        public string ProtocolVersion { get; set; } = "1.11";

        #region State for tests

        public int SlotId { get { lock (Sync) { return _slotId; } } }
        public bool SingleClip { get { lock (Sync) { return _singleClip; } } }
        public bool Loop { get { lock (Sync) { return _loop; } } }
        public bool Recording { get { lock (Sync) { return _recording; } } }
        public string PlayRangeIn { get; private set; }
        public string PlayRangeOut { get; private set; }

        public Dictionary<string, string> Configuration
        {
            get { lock (Sync) { return new Dictionary<string, string>(_config); } }
        }

        public List<DeckTimelineClip> Timeline
        {
            get
            {
                lock (Sync)
                {
                    return _timeline.Select((e, i) => new DeckTimelineClip { Id = i + 1, Name = e.Clip.Name, StartTimecode = ToTimecode(e.Clip.Start), DurationTimecode = ToTimecode(e.Clip.Duration), InTimecode = ToTimecode(e.In), OutTimecode = ToTimecode(e.Out) }).ToList();
                }
            }
        }

        public List<DeckClip> DiskList(int slotId)
        {
            lock (Sync)
            {
                return _slots[slotId].Clips.Select(c => new DeckClip { Id = c.Id, Name = c.Name, FileFormat = c.FileFormat, VideoFormat = VideoFormat, StartTimecode = ToTimecode(c.Start), DurationTimecode = ToTimecode(c.Duration) }).ToList();
            }
        }

        /// <summary>Puts a clip on a disk (not on the timeline).</summary>
        public void AddClip(int slotId, string name, string startTimecode, string durationTimecode)
        {
            lock (Sync)
            {
                List<Clip> clips = _slots[slotId].Clips;
                clips.Add(new Clip { Id = clips.Count == 0 ? 1 : clips.Max(c => c.Id) + 1, Name = name, FileFormat = "QuickTimeProRes", Start = ToFrames(startTimecode), Duration = Math.Max(1, ToFrames(durationTimecode)) });
            }
        }

        #endregion

        #region Timecode

        public static int ToFrames(string timecode)
        {
            string[] parts = (timecode ?? string.Empty).Trim().Split(':', ';', '.');
            int h, m, s, f;
            if (parts.Length != 4 || !int.TryParse(parts[0], out h) || !int.TryParse(parts[1], out m) || !int.TryParse(parts[2], out s) || !int.TryParse(parts[3], out f))
            {
                return -1;
            }
            return ((h * 60 + m) * 60 + s) * Fps + f;
        }

        public static string ToTimecode(long frames)
        {
            frames = Math.Max(0, frames) % (24L * 3600 * Fps);
            return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", frames / (3600 * Fps), frames / (60 * Fps) % 60, frames / Fps % 60, frames % Fps);
        }

        #endregion

        protected override void OnConnected(Connection connection)
        {
            connection.Tag = new HashSet<string>();
            connection.Send("500 connection info:" + Eol + "protocol version: " + ProtocolVersion + Eol + "model: " + Model + Eol + Eol);
        }

        protected override void OnLine(Connection connection, string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            // A real deck plays on its own and reports when it stops. Here the position moves only
            // when a command line arrives, so reaching the end of the timeline is noticed, and its
            // 508 block sent, only on the next command from any client.
            Advance();
            string before = TransportKey();
            int colon = line.IndexOf(':');
            string name = colon < 0 ? line : line.Substring(0, colon).Trim();
            string args = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
            if (name == "quit")
            {
                connection.Close();
                return;
            }
            connection.Send(Handle(connection, name, args));
            if (TransportKey() != before)
            {
                NotifyAll("transport", TransportBlock("508"));
            }
            SendNotifications();
        }

        private string Handle(Connection connection, string name, string args)
        {
            const string ok = "200 ok" + Eol;
            const string syntaxError = "100 syntax error" + Eol;
            const string invalidValue = "102 invalid value" + Eol;
            const string timelineEmpty = "107 timeline empty" + Eol;
            string value;
            int number;
            switch (name)
            {
                case "transport info":
                    return TransportBlock("208");
                case "play":
                    string single = Param(args, "single clip"), loop = Param(args, "loop"), speed = Param(args, "speed");
                    if (args.Length > 0 && single == null && loop == null && speed == null
                        || single != null && single != "true" && single != "false" || loop != null && loop != "true" && loop != "false"
                        || speed != null && !int.TryParse(speed, out number))
                    {
                        return syntaxError;
                    }
                    _singleClip = single != null ? single == "true" : _singleClip;
                    _loop = loop != null ? loop == "true" : _loop;
                    if (args.Length == 0 || speed != null)
                    {
                        number = speed == null ? 100 : int.Parse(speed);
                        return Move(number > 0 && number <= 100 ? "play" : "shuttle", number) ? ok : timelineEmpty;
                    }
                    return ok;
                case "shuttle":
                    if (!int.TryParse(Param(args, "speed"), out number))
                    {
                        return syntaxError;
                    }
                    return Move("shuttle", number) ? ok : timelineEmpty;
                case "stop":
                    FinishRecord();
                    _status = "stopped";
                    _speed = 0;
                    return ok;
                case "preview":
                    value = Param(args, "enable");
                    if (value != "true" && value != "false")
                    {
                        return syntaxError;
                    }
                    FinishRecord();
                    _status = value == "true" ? "preview" : "stopped";
                    _speed = 0;
                    return ok;
                // Nothing is captured. FinishRecord, run by a later transport or slot command,
                // appends a clip whose length is the time elapsed since this command, at least one
                // frame. It names the clip from the given name or the record prefix and adds
                // ".mov".
                case "record":
                    if (!_recording)
                    {
                        FinishRecord();
                        _recording = true;
                        _recordName = Param(args, "name") ?? (_config["record prefix"] + "_" + (_slots[_slotId].Clips.Count + 1).ToString("0000"));
                        _recordStart = _config["timecode input"] == "preset" ? Math.Max(0, ToFrames(_config["timecode preset"])) : (int)(DateTime.Now.TimeOfDay.TotalSeconds * Fps);
                        _recordTick = Stopwatch.GetTimestamp();
                        _status = "record";
                        _speed = 0;
                    }
                    return ok;
                case "goto":
                    return Goto(args) ?? ok;
                case "jog":
                    value = Param(args, "timecode");
                    int jog = ToFrames(value?.TrimStart('+', '-'));
                    if (jog < 0)
                    {
                        return syntaxError;
                    }
                    if (_clipIndex < 0)
                    {
                        return timelineEmpty;
                    }
                    FinishRecord();
                    SetPosition(value.StartsWith("+") ? _position + jog : value.StartsWith("-") ? _position - jog : jog);
                    _status = "jog";
                    _speed = 0;
                    return ok;
                // The range is only stored for tests. Advance ignores PlayRangeIn and
                // PlayRangeOut, so playback still runs over the whole timeline, unlike a real
                // deck, which keeps playback within the range.
                case "playrange set":
                    if (ToFrames(Param(args, "in")) < 0 || ToFrames(Param(args, "out")) < 0)
                    {
                        return syntaxError;
                    }
                    PlayRangeIn = Param(args, "in");
                    PlayRangeOut = Param(args, "out");
                    return ok;
                case "playrange clear":
                    PlayRangeIn = PlayRangeOut = null;
                    return ok;
                case "clips get":
                    StringBuilder clips = new StringBuilder("205 clips info:" + Eol + "clip count: " + _timeline.Count + Eol);
                    for (int i = 0; i < _timeline.Count; i++)
                    {
                        Entry e = _timeline[i];
                        clips.Append((i + 1) + ": " + ToTimecode(e.Clip.Start) + " " + ToTimecode(e.Clip.Duration) + " " + ToTimecode(e.In) + " " + ToTimecode(e.Out) + " " + e.Clip.Name + Eol);
                    }
                    return clips + Eol;
                case "clips add":
                    Clip clip = _slots[_slotId].Clips.FirstOrDefault(c => c.Name == Param(args, "name"));
                    if (clip == null)
                    {
                        return Param(args, "name") == null ? syntaxError : invalidValue;
                    }
                    int clipIn = Param(args, "in") == null ? clip.Start : ToFrames(Param(args, "in"));
                    int clipOut = Param(args, "out") == null ? clip.Start + clip.Duration : ToFrames(Param(args, "out"));
                    if (clipIn < 0 || clipOut <= clipIn)
                    {
                        return invalidValue;
                    }
                    _timeline.Add(new Entry { Clip = clip, In = clipIn, Out = clipOut });
                    if (_clipIndex < 0)
                    {
                        _clipIndex = 0;
                        _position = clipIn;
                    }
                    return ok;
                case "clips clear":
                    _timeline.Clear();
                    SelectClip(-1);
                    return ok;
                case "slot select":
                    if (!int.TryParse(Param(args, "slot id"), out number) || !_slots.ContainsKey(number))
                    {
                        return invalidValue;
                    }
                    FinishRecord();
                    _slotId = number;
                    LoadSlotTimeline();
                    return ok;
                case "slot info":
                    return ParseSlot(args, out number) ? SlotBlock("202", number) : invalidValue;
                case "disk list":
                    if (!ParseSlot(args, out number))
                    {
                        return invalidValue;
                    }
                    StringBuilder disk = new StringBuilder("206 disk list:" + Eol + "slot id: " + number + Eol);
                    foreach (Clip c in _slots[number].Clips)
                    {
                        disk.Append(c.Id + ": " + c.Name + " " + c.FileFormat + " " + VideoFormat + " " + ToTimecode(c.Duration) + Eol);
                    }
                    return disk + Eol;
                case "configuration":
                    if (args.Length == 0)
                    {
                        return ConfigurationBlock("211");
                    }
                    int separator = args.IndexOf(": ");
                    string key = separator < 0 ? null : args.Substring(0, separator).Trim();
                    if (key == null || !_config.ContainsKey(key))
                    {
                        return syntaxError;
                    }
                    _config[key] = args.Substring(separator + 2).Trim();
                    NotifyAll("configuration", ConfigurationBlock("511"));
                    return ok;
                case "notify":
                    HashSet<string> subscriptions = (HashSet<string>)connection.Tag;
                    if (args.Length == 0)
                    {
                        return "209 notify:" + Eol + string.Concat(_notifyKeys.Select(k => k + ": " + (subscriptions.Contains(k) ? "true" : "false") + Eol)) + Eol;
                    }
                    string[] pair = args.Split(':');
                    if (pair.Length != 2 || !_notifyKeys.Contains(pair[0].Trim()) || pair[1].Trim() != "true" && pair[1].Trim() != "false")
                    {
                        return syntaxError;
                    }
                    if (pair[1].Trim() == "true")
                    {
                        subscriptions.Add(pair[0].Trim());
                    }
                    else
                    {
                        subscriptions.Remove(pair[0].Trim());
                    }
                    return ok;
                case "remote":
                    if (args.Length == 0)
                    {
                        return RemoteBlock("210");
                    }
                    string enable = Param(args, "enable"), overrideValue = Param(args, "override");
                    if (enable == null && overrideValue == null || enable != null && enable != "true" && enable != "false" || overrideValue != null && overrideValue != "true" && overrideValue != "false")
                    {
                        return syntaxError;
                    }
                    _remoteEnabled = enable != null ? enable == "true" : _remoteEnabled;
                    _remoteOverride = overrideValue != null ? overrideValue == "true" : _remoteOverride;
                    NotifyAll("remote", RemoteBlock("510"));
                    return ok;
                // Only checks that an enable parameter is present and otherwise does nothing. A
                // real deck identifies itself to the operator.
                case "identify":
                    return Param(args, "enable") != null ? ok : syntaxError;
                case "format":
                    value = Param(args, "confirm");
                    if (value != null)
                    {
                        if (_formatToken == null || value != _formatToken)
                        {
                            return invalidValue;
                        }
                        _formatToken = null;
                        _slots[_formatSlot].Clips.Clear();
                        if (_formatSlot == _slotId)
                        {
                            LoadSlotTimeline();
                        }
                        NotifyAll("slot", SlotBlock("502", _formatSlot));
                        return ok;
                    }
                    value = Param(args, "prepare");
                    if (!int.TryParse(Param(args, "slot id"), out number) || !_slots.ContainsKey(number) || value != "exFAT" && value != "HFS+")
                    {
                        return syntaxError;
                    }
                    _formatSlot = number;
                    _formatToken = Guid.NewGuid().ToString("N").Substring(0, 8);
                    return "216 format ready:" + Eol + _formatToken + Eol + Eol;
                case "help":
                    return "201 help:" + Eol + "transport info, play, shuttle, stop, preview, record, goto, jog, playrange, clips get, clips add, clips clear," + Eol
                        + "slot select, slot info, disk list, configuration, notify, remote, identify, format, help, quit" + Eol + Eol;
                default:
                    return syntaxError;
            }
        }

        #region Transport

        private string TransportKey()
        {
            return _status + "|" + _speed + "|" + _slotId + "|" + _clipIndex + "|" + _singleClip + "|" + _loop;
        }

        private string CurrentTimecode()
        {
            if (_recording)
            {
                return ToTimecode(_recordStart + (long)((Stopwatch.GetTimestamp() - _recordTick) * Fps / Stopwatch.Frequency));
            }
            return _clipIndex < 0 ? "00:00:00:00" : ToTimecode((long)Math.Floor(_position));
        }

        private bool Move(string status, int speed)
        {
            if (_timeline.Count == 0)
            {
                return false;
            }
            FinishRecord();
            if (_clipIndex < 0)
            {
                SelectClip(0);
            }
            _status = status;
            _speed = speed;
            return true;
        }

        private string Goto(string args)
        {
            if (_timeline.Count == 0)
            {
                return "107 timeline empty" + Eol;
            }
            string value;
            int number;
            if ((value = Param(args, "clip id")) != null && int.TryParse(value, out number))
            {
                SelectClip(Math.Clamp(value.StartsWith("+") || value.StartsWith("-") ? _clipIndex + number : number - 1, 0, _timeline.Count - 1));
            }
            else if ((value = Param(args, "clip")) == "start" || value == "end")
            {
                SelectClip(Math.Max(0, _clipIndex));
                SetPosition(value == "start" ? _timeline[_clipIndex].In : _timeline[_clipIndex].Out - 1);
            }
            else if ((value = Param(args, "timeline")) == "start" || value == "end")
            {
                SelectClip(value == "start" ? 0 : _timeline.Count - 1);
                SetPosition(value == "start" ? _timeline[_clipIndex].In : _timeline[_clipIndex].Out - 1);
            }
            else if (value != null && int.TryParse(value, out number) && number >= 0)
            {
                int i = 0;
                while (i < _timeline.Count - 1 && number >= _timeline[i].Out - _timeline[i].In)
                {
                    number -= _timeline[i].Out - _timeline[i].In;
                    i++;
                }
                SelectClip(i);
                SetPosition(_timeline[i].In + number);
            }
            else if ((value = Param(args, "timecode")) != null && ToFrames(value) >= 0)
            {
                SelectClip(Math.Max(0, _clipIndex));
                SetPosition(ToFrames(value));
            }
            else
            {
                return "100 syntax error" + Eol;
            }
            return null;
        }

        private void SelectClip(int index)
        {
            _clipIndex = index;
            if (index < 0)
            {
                _position = 0;
                if (_status != "record")
                {
                    _status = _status == "preview" ? "preview" : "stopped";
                    _speed = 0;
                }
                return;
            }
            _position = _timeline[index].In;
        }

        /// <summary>Position inside the current clip, kept between its in and out points.</summary>
        private void SetPosition(double frame)
        {
            _position = Math.Clamp(frame, _timeline[_clipIndex].In, _timeline[_clipIndex].Out - 1);
        }

        /// <summary>Runs the play clock up to now: crosses clips, loops, or stops at the end.</summary>
        private void Advance()
        {
            long now = Stopwatch.GetTimestamp();
            double delta = (now - _lastTick) * (double)Fps / Stopwatch.Frequency * _speed / 100.0;
            _lastTick = now;
            if (_clipIndex < 0 || _speed == 0 || (_status != "play" && _status != "shuttle"))
            {
                return;
            }
            _position += delta;
            while (true)
            {
                Entry clip = _timeline[_clipIndex];
                bool forward = _position >= clip.Out;
                if (!forward && _position >= clip.In)
                {
                    return;
                }
                double over = forward ? _position - clip.Out : clip.In - _position;
                int next = _singleClip ? _clipIndex : _clipIndex + (forward ? 1 : -1);
                if (next < 0 || next >= _timeline.Count)
                {
                    next = forward ? 0 : _timeline.Count - 1;
                }
                if (!_loop && (_singleClip || next != _clipIndex + (forward ? 1 : -1)))
                {
                    _position = forward ? clip.Out - 1 : clip.In;
                    _status = "stopped";
                    _speed = 0;
                    return;
                }
                _clipIndex = next;
                _position = forward ? _timeline[next].In + over : _timeline[next].Out - over;
            }
        }

        private void FinishRecord()
        {
            if (!_recording)
            {
                return;
            }
            _recording = false;
            List<Clip> clips = _slots[_slotId].Clips;
            string name = _recordName.EndsWith(".mov") ? _recordName : _recordName + ".mov";
            Clip clip = new Clip { Id = clips.Count == 0 ? 1 : clips.Max(c => c.Id) + 1, Name = name, FileFormat = _config["file format"], Start = _recordStart };
            clip.Duration = (int)Math.Max(1, (Stopwatch.GetTimestamp() - _recordTick) * Fps / Stopwatch.Frequency);
            clips.Add(clip);
            _timeline.Add(new Entry { Clip = clip, In = clip.Start, Out = clip.Start + clip.Duration });
            _status = "stopped";
            if (_clipIndex < 0)
            {
                SelectClip(0);
            }
        }

        private void LoadSlotTimeline()
        {
            _timeline.Clear();
            foreach (Clip clip in _slots[_slotId].Clips)
            {
                _timeline.Add(new Entry { Clip = clip, In = clip.Start, Out = clip.Start + clip.Duration });
            }
            SelectClip(_timeline.Count > 0 ? 0 : -1);
            if (_status == "play" || _status == "shuttle" || _status == "jog")
            {
                _status = "stopped";
                _speed = 0;
            }
        }

        #endregion

        #region Blocks

        private string TransportBlock(string code)
        {
            // "display timecode:" comes before "timecode:"; both carry the same position.
            string timecode = CurrentTimecode();
            return code + " transport info:" + Eol + "status: " + _status + Eol + "speed: " + _speed + Eol + "slot id: " + _slotId + Eol
                + "clip id: " + (_clipIndex + 1) + Eol + "single clip: " + Bool(_singleClip) + Eol + "display timecode: " + timecode + Eol
                + "timecode: " + timecode + Eol + "video format: " + VideoFormat + Eol + "loop: " + Bool(_loop) + Eol + Eol;
        }

        private string SlotBlock(string code, int slotId)
        {
            // Remaining recording time is a fixed three hours, minus the whole seconds of all clip
            // durations on that slot, floored at zero. It does not come from disk space. The slot
            // is always reported as mounted.
            int used = _slots[slotId].Clips.Sum(c => c.Duration) / Fps;
            return code + " slot info:" + Eol + "slot id: " + slotId + Eol + "status: mounted" + Eol + "volume name: " + _slots[slotId].Volume + Eol
                + "recording time: " + Math.Max(0, 3 * 3600 - used) + Eol + "video format: " + VideoFormat + Eol + Eol;
        }

        private string ConfigurationBlock(string code)
        {
            return code + " configuration:" + Eol + string.Concat(_configKeys.Select(k => k + ": " + _config[k] + Eol)) + Eol;
        }

        private string RemoteBlock(string code)
        {
            return code + " remote info:" + Eol + "enabled: " + Bool(_remoteEnabled) + Eol + "override: " + Bool(_remoteOverride) + Eol + Eol;
        }

        /// <summary>Queues an asynchronous 5xx block; sent after the reply to the current command.</summary>
        private void NotifyAll(string subscription, string block)
        {
            _notifications.Add(new KeyValuePair<string, string>(subscription, block));
        }

        private void SendNotifications()
        {
            foreach (KeyValuePair<string, string> notification in _notifications)
            {
                foreach (Connection connection in Connections)
                {
                    if (((HashSet<string>)connection.Tag).Contains(notification.Key))
                    {
                        connection.Send(notification.Value);
                    }
                }
            }
            _notifications.Clear();
        }

        /// <summary>"slot info", "slot info: 2" (as the client sends it) or "slot info: slot id: 2".</summary>
        private bool ParseSlot(string args, out int slotId)
        {
            slotId = _slotId;
            if (args.Length == 0)
            {
                return true;
            }
            return int.TryParse(Param(args, "slot id") ?? args, out slotId) && _slots.ContainsKey(slotId);
        }

        /// <summary>Value after "key:" (at the start or after a space), up to the next space; "name" runs to the end.</summary>
        private static string Param(string args, string key)
        {
            int i = -1;
            do
            {
                i = args.IndexOf(key + ":", i + 1, StringComparison.Ordinal);
            }
            while (i > 0 && args[i - 1] != ' ');
            if (i < 0)
            {
                return null;
            }
            string rest = args.Substring(i + key.Length + 1).TrimStart();
            int end = rest.IndexOf(' ');
            return key == "name" || end < 0 ? rest : rest.Substring(0, end);
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        #endregion
    }
}
