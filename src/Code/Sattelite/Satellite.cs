/*
 * Each frame, turns the player's distance into a signal strength and sends it to the radio as this
 * satellite's channel volume.
 */
using UnityEngine;

namespace Code.Sattelite
{
    public class Satellite : MonoBehaviour
    {
        [SerializeField] private Transform _player;
        [SerializeField] private AnimationCurve _falloffCurve;
        public float Frequency;
        public int Channel;
        public bool IsOn = true;
        public float VolumeCoefficient = 1;
        float maxDistance = 100;

        private void Update()
        {
            var distance = Vector3.Distance(_player.position, transform.position);
            // At 25 units, the falloff curve is read at 0.75, and the result times
            // VolumeCoefficient is clamped to 0..1.
            var strength = Mathf.Clamp01(_falloffCurve.Evaluate(1 - distance / maxDistance) * VolumeCoefficient);
            Radio.Instance.SetChannelVolume(Channel, strength);
        }
    }
}
