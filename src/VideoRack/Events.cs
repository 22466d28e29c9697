namespace VideoRack.Events
{
}
