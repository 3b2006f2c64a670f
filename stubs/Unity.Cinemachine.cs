// Stand-in for Cinemachine's CinemachineCamera. Not Cinemachine's code: it holds what it follows
// and its priority; the camera with the highest priority would be live.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;
        public int Priority;
    }
}
