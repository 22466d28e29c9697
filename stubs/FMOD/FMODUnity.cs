// Stand-in for FMOD for Unity, written for this project: the demo only imports the namespace,
// so it holds a single empty type to exist.
namespace FMODUnity
{
    public static class RuntimeManager
    {
    }
}
