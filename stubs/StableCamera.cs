// Stand-in for the other camera mod's body hider, which can't be had here: one empty component
// with the full type name that the plug-in looks for on the main camera.
using UnityEngine;

namespace Linkoid.Peak.StableCamera
{
    public class MainCameraBodyHider : MonoBehaviour
    {
    }
}
