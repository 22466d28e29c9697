namespace VideoRack
{
    /// <summary>
    /// Transport verbs sent to the modules by the rack remote and the keyboard shortcuts.
    /// </summary>
    public enum TransportCommand
    {
        Play,
        Pause,
        Stop,
        Rewind,
        Previous,
        Next,
        Record,
        StopRecord
    }
}
