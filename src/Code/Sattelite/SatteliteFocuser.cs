/*
 * Switches Cinemachine views while something is inside this object's trigger. Entering aims the
 * satellite camera at this transform and gives it priority 20 over the player camera's 10; exiting
 * swaps the priorities back.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace Code.Sattelite
{
    public class SatteliteFocuser : MonoBehaviour
    {
        [SerializeField] private CinemachineCamera _playerCamera;
        [SerializeField] private CinemachineCamera _satelliteCamera;


        private void OnTriggerEnter(Collider other)
        {
            _satelliteCamera.Follow = transform;
            _playerCamera.Priority = 10;
            _satelliteCamera.Priority = 20;
        }

        private void OnTriggerExit(Collider other)
        {
            _playerCamera.Priority = 20;
            _satelliteCamera.Priority = 10;
        }
    }
}
