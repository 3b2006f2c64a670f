/*
 * Each frame, scans every listed satellite to point the camera at the nearest one and to set the
 * radio noise from the best signal among the satellites that are still on. A satellite's clarity
 * is the product of how directly the player faces it and how close Tune is to its Frequency. Noise
 * volume is one minus the highest clarity.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace Code.Sattelite
{
    public class SatelliteLocator : MonoBehaviour
    {
        [SerializeField] private List<Satellite> _satellites;
        [SerializeField] private Transform _player;
        [SerializeField] private CinemachineCamera _camera;
        [SerializeField] private Radio _radio;

        private void Update()
        {
            Satellite closestSatellite = null;
            var minDistance = float.MaxValue;
            // A clarity is never below 0, so with no satellite on the noise is at its full volume;
            // the list must not be empty, or closestSatellite is null on the next use.
            var maxClarity = 0f;
            foreach (var satellite in _satellites)
            {
                var distance = Vector3.Distance(_player.position, satellite.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestSatellite = satellite;
                }

                if (satellite.IsOn)
                {
                    float clarity = GetDirectionalClarity(satellite) * GetFrequencyClarity(satellite);
                    maxClarity = Mathf.Max(maxClarity, clarity);
                }
            }

            // The nearest satellite is followed whether or not it is on.
            _camera.Follow = closestSatellite.transform;
            _radio.SetNoiseVolume(1 - maxClarity);
        }

        private float GetDirectionalClarity(Satellite satellite)
        {
            // Clarity is 0 when the satellite is more than 60 degrees off the player's forward
            // (dot below 0.5) and rises linearly to 1 when facing it straight on: a dot of 0.75
            // gives 0.5.
            var dotProduct = Vector3.Dot((satellite.transform.position - _player.position).normalized, _player.forward);
            if (dotProduct < 0.5f)
                return 0;
            return Mathf.Clamp01((dotProduct - 0.5f) / 0.5f);
        }

        private float GetFrequencyClarity(Satellite satellite)
        {
            // Clarity falls linearly to 0 at two units apart: Tune 94 against Frequency 95 gives
            // 0.5.
            var frequencyDistance = Mathf.Abs(_radio.Tune - satellite.Frequency);
            if (frequencyDistance > 2)
                return 0;
            return Mathf.Clamp01(1 - frequencyDistance / 2);
        }
    }
}
