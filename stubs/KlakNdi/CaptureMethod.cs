// Stand-in for KlakNDI, written for this project: where an NdiSender takes its picture from.
namespace Klak.Ndi
{
    public enum CaptureMethod
    {
        Texture,
    }
}
