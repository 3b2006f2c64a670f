/*
 * Lets the player switch off one satellite while inside this object's trigger. The trigger toggles
 * eligibility and the spacebar prompt, and the shared turn-off input event runs TryTurnOff.
 * TryTurnOff silences the satellite, waits two seconds, then counts it and checks for the win.
 */
using System;
using System.Collections;
using Code.Input;
using UnityEngine;

namespace Code.Sattelite
{
    public class SatelliteTurnOffService : MonoBehaviour
    {
        [SerializeField] private Satellite _satellite;
        [SerializeField] private AudioSource _turnoffSound;
        [SerializeField] private AudioClip _turnoffClip;
        [SerializeField] private AnimationCurve _turnoffCurve;
        private UserInputService _inputService = null;

        private bool isEligibleForTurnoff;
        void Awake()
        {
            _inputService = UserInputService.Instance;
            _inputService.OnSatelliteTurnOff += TryTurnOff;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Any collider entering the trigger counts, and the prompt shows only while the
            // satellite is still on.
            isEligibleForTurnoff = true;
            if(_satellite.IsOn)
                UiService.Instance.SetSpacebarState(true);
        }

        private void OnTriggerExit(Collider other)
        {
            isEligibleForTurnoff = false;
            UiService.Instance.SetSpacebarState(false);
        }

        private async void TryTurnOff()
        {
            if (isEligibleForTurnoff && _satellite.IsOn)
            {
                // IsOn is cleared before the wait, so repeated presses during the wait do nothing
                // and SatelliteLocator stops using this satellite's clarity.
                _satellite.IsOn = false;
                _turnoffSound.PlayOneShot(_turnoffClip);
                // A zero coefficient makes Satellite.Update send a channel volume of 0.
                _satellite.VolumeCoefficient = 0;
                UiService.Instance.SetSpacebarState(false);
                await Awaitable.WaitForSecondsAsync(2f);
                SatelliteCounter.Instance.AddCounter();
                SatelliteCounter.Instance.CheckWin();
            }
            
        }

        /// <summary>
        /// Ramps VolumeCoefficient down to 1 minus the curve value over two seconds, then sets it
        /// to 0.
        /// </summary>
        private IEnumerator TurnoffCoroutine()
        {
            float progress = 0;
            while (progress < 2f)
            {
                progress += Time.deltaTime;
                _satellite.VolumeCoefficient = 1 - _turnoffCurve.Evaluate(progress / 2f);
                yield return null;
            }

            _satellite.VolumeCoefficient = 0;
        }
    }
}
