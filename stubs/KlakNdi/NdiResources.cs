// Stand-in for KlakNDI, written for this project: the sender's shader resources (an asset the
// scene hands over; the stand-in needs nothing from it).
using UnityEngine;

namespace Klak.Ndi
{
    public class NdiResources : ScriptableObject
    {
    }
}
