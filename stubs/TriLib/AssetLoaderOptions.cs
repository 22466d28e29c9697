// Stand-in for TriLib, written for this project: the model-loading options type, which the
// program only declares a field of.
namespace TriLibCore
{
    public class AssetLoaderOptions
    {
    }
}
