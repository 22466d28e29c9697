// Stand-in for KlakNDI, written for this project: discovery of the NDI sources, which are the
// senders published in this process.
using System.Collections.Generic;

namespace Klak.Ndi
{
    public static class NdiFinder
    {
        public static IEnumerable<string> sourceNames
        {
            get { return NdiSender.PublishedNames(); }
        }
    }
}
