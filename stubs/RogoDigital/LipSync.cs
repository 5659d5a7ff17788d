// Stand-in for RogoDigital's LipSync (an asset-store package): the type alone, as NativeBridge only
// holds a reference to it.
using UnityEngine;

namespace RogoDigital.Lipsync
{
    public class LipSync : MonoBehaviour { }
}
