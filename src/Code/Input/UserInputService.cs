/*
 * Turns actions from the UserInput wrapper into state and callbacks that other components read: a
 * movement vector with an IsMoving flag, a tune axis with start and end callbacks, and turn-on,
 * turn-off and pause presses. OnEnable makes the most recently enabled instance the static
 * Instance, builds a fresh wrapper, hooks every handler and enables all maps, but keeps TurnOff
 * off until the first TurnOn press. While locomotion is held, a coroutine plays a footstep sound
 * every quarter second, and cancelling the action stops it. Pause flips a local flag and passes it
 * to UiService.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Code.Input
{
    public class UserInputService : MonoBehaviour
    {
        /// <summary>
        /// Latest locomotion value, set back to zero on cancel; PlayerMotor reads it together with
        /// IsMoving on every FixedUpdate.
        /// </summary>
        public Vector2 Direction = Vector2.zero;

        private static UserInputService _instance;

        [SerializeField] private AudioSource _walkSource;
        [SerializeField] private AudioClip _walkSound;

        [SerializeField] private AudioSource _turnOnSource;
        [SerializeField] private AudioClip _turnOnSound;

        public static UserInputService Instance => _instance;
        public bool IsMoving { get; private set; }

        private Coroutine _walkCoroutine;
        private UserInput _input;
        private bool _isPaused;

        /// <summary>
        /// Tune axis value while the action is performed, set back to 0 on cancel; it is already
        /// set when OnTuneStarted fires.
        /// </summary>
        public float TuneDirection;

        public Action OnTuneStarted;

        public Action OnTuneEnded;
        
        public Action OnTurnOn;
        
        public Action OnSatelliteTurnOff;

        private void OnEnable()
        {
            // The field is not cleared in OnDisable, so Instance still points at this component
            // after it is disabled.
            _instance = this;
            _input = new UserInput();
            _input.Player.Locomotion.started += OnLocomotionStarted;
            _input.Player.Locomotion.performed += OnPlayerLocomotionPerformed;
            _input.Player.Locomotion.canceled += OnPlayerLocomotionCanceled;
            _input.Radio.Tune.performed += OnTunePerformed;
            _input.Radio.Tune.canceled += OnTuneCanceled;
            _input.Radio.TurnOn.started += OnTurnOnStarted;
            _input.Player.TurnOff.started += OnTurnoffStarted;
            _input.Game.Pause.started += TogglePause;
            _input.Enable();
            // Enable() switches on every map, so TurnOff is switched back off here;
            // OnTurnOnStarted turns it on.
            _input.Player.TurnOff.Disable();
        }

        private void OnDisable()
        {
            _input.Player.Locomotion.started -= OnLocomotionStarted;
            _input.Player.Locomotion.performed -= OnPlayerLocomotionPerformed;
            _input.Player.Locomotion.canceled -= OnPlayerLocomotionCanceled;
            _input.Radio.Tune.performed -= OnTunePerformed;
            _input.Radio.Tune.canceled -= OnTuneCanceled;
            _input.Radio.TurnOn.started -= OnTurnOnStarted;
            _input.Player.TurnOff.started -= OnTurnoffStarted;
            _input.Game.Pause.started -= TogglePause;
            _input.Disable();
            // OnEnable makes a new wrapper, so this one is released here.
            _input.Dispose();
            // With canceled unhooked, a walk under way is stopped here, so the next start plays
            // footsteps again.
            if (_walkCoroutine != null) StopCoroutine(_walkCoroutine);
            _walkCoroutine = null;
        }

        private void OnLocomotionStarted(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Keeps a second footstep loop from starting if started fires again before canceled.
            if (_walkCoroutine != null) return;
            _walkCoroutine = StartCoroutine(WalkSoundCoroutine());
        }

        private IEnumerator WalkSoundCoroutine()
        {
            while (true)
            {
                // The wait comes before the sound, so a tap shorter than 0.25 s plays no footstep.
                yield return new WaitForSeconds(0.25f);
                _walkSource.PlayOneShot(_walkSound);
            }
        }

        private void OnPlayerLocomotionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            IsMoving = true;
            Direction = context.ReadValue<Vector2>();
        }

        private void OnPlayerLocomotionCanceled(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            IsMoving = false;
            Direction = Vector2.zero;
            StopCoroutine(_walkCoroutine);
            _walkCoroutine = null;
        }

        private void OnTunePerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            TuneDirection = context.ReadValue<float>();
            OnTuneStarted?.Invoke();
        }

        private void OnTuneCanceled(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            TuneDirection = 0;
            OnTuneEnded?.Invoke();
        }

        private void OnTurnOnStarted(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Only the sound depends on the radio being off; the event, hiding the spacebar prompt
            // and enabling TurnOff run on every press.
            if (!Radio.Instance.IsTurnedOn)
            {
                _turnOnSource.PlayOneShot(_turnOnSound);
            }
            OnTurnOn?.Invoke();
            UiService.Instance.SetSpacebarState(false);
            _input.Player.TurnOff.Enable();
        }

        private void OnTurnoffStarted(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            OnSatelliteTurnOff?.Invoke();
        }

        /// <summary>
        /// A disabled action raises no started callbacks, so turning TurnOn off here keeps
        /// OnTurnOnStarted from running.
        /// </summary>
        public void SetRadioTurnState(bool enable)
        {
            if (enable)
            {
                _input.Radio.TurnOn.Enable();
            }
            else
            {
                _input.Radio.TurnOn.Disable();
            }
        }

        private void TogglePause(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // The flag starts false and is not reset when the component is enabled again.
            _isPaused = !_isPaused;
            UiService.Instance.SetPauseState(_isPaused);
        }
    }
}
