namespace VideoRack.Events
{
    // A namespace exists only with a type in it; this one is named by a using directive.
    internal static class EventsNamespace
    {
    }
}
