/*
 * Drives a tuning slider and the radio's audio. Each frame it moves Tune by the input direction,
 * scaled by a modifier that grows along _modifierCurve while tuning is held, plays a tick for each
 * 0.5 step crossed, and copies Tune onto the slider. The slider stays invisible until the OnTurnOn
 * event fades it in and sets IsTurnedOn; until then, channel and noise volumes are zero and ticks
 * are silent. Satellite and SatelliteLocator push volumes in through the static Instance, which is
 * set in OnEnable.
 */
using System.Collections.Generic;
using System.Threading;
using Code.Input;
using Code.Sattelite;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Code
{
    public class Radio : MonoBehaviour
    {
        private static Radio _instance;
        [SerializeField] private Slider _slider;
        [SerializeField] private Image _sliderBackground;
        [SerializeField] private Image _sliderHandle;
        [SerializeField] private AnimationCurve _modifierCurve;
        [SerializeField] private AnimationCurve _fadeCurve;

        [SerializeField] private AudioSource _noiseSource;
        [SerializeField] private AudioSource _tickSource;

        [SerializeField] private AudioClip _tickSound;
        private UserInputService _inputService = null;
        public bool IsTurnedOn;

        private UniTask _tuneTask;
        private CancellationTokenSource _tuneCts;
        [SerializeField] private float _modifierTime = 5f;
        [SerializeField] private float _fadeTime = 2f;
        /// <summary>
        /// Tune moves by direction times this times the modifier on every frame, with no scaling by
        /// frame time: at modifier 1 and direction 1, Tune rises 0.25 per frame.
        /// </summary>
        private const float TUNE_COEFFICIENT = 0.25f;
        private const float NOISE_COEFFICIENT = .4f;
        private const float TICK_GAP = .5f;

        private bool _ticked;

        private float _tuneValue = 94;

        public Dictionary<Satellite, float> satelliteVolumes = new Dictionary<Satellite, float>();
        public List<AudioSource> AudioSources = new List<AudioSource>();

        public static Radio Instance => _instance;

        private float _tuneModifier;

        public float Tune
        {
            get => _tuneValue;
            set => _tuneValue = Mathf.Clamp(value, _slider.minValue, _slider.maxValue);
        }

        private void OnEnable()
        {
            _instance = this;
        }

        private void Awake()
        {
            // UserInputService.Instance must already be set when this Awake runs, or the
            // subscriptions below dereference null.
            _inputService = UserInputService.Instance;
            _inputService.OnTuneStarted += OnTuneStarted;
            _inputService.OnTuneEnded += OnTuneEnded;
            _inputService.OnTurnOn += FadeInSlider;
        }

        private void Start()
        {
            MakeInvisible();
        }

        private void Update()
        {
            // Input is applied before the slider update, so the slider shows this frame's Tune.
            MoveTune(_inputService.TuneDirection);
            UpdateSlider();
        }

        private void MoveTune(float direction)
        {
            if (Mathf.Approximately(direction, 0f))
                return;
            var prevTune = _tuneValue;
            Tune += direction * TUNE_COEFFICIENT * _tuneModifier;
            // A tick plays when Tune crosses a multiple of TICK_GAP. Going from 94.4 to 94.6 gives
            // floors 188 and 189, so one tick plays. At most one tick plays per frame, even when
            // several steps are crossed.
            var prevFloor = Mathf.FloorToInt(prevTune / TICK_GAP);
            var currentFloor = Mathf.FloorToInt(_tuneValue / TICK_GAP);
            if (prevFloor != currentFloor)
            {
                Tick();
            }
        }

        private void OnTuneStarted()
        {
            // A new press cancels any running ramp, so only one task writes _tuneModifier.
            if (_tuneCts != null)
            {
                EndModifierTask();
            }

            _tuneCts = new CancellationTokenSource();
            _tuneTask = IncreaseModifierAsync(_tuneCts.Token);
        }

        private void OnTuneEnded()
        {
            // Zeroing the modifier stops MoveTune at once, because movement is multiplied by it.
            // EndModifierTask dereferences _tuneCts, so it relies on OnTuneStarted having set it.
            _tuneModifier = 0;
            EndModifierTask();
        }

        private async UniTask IncreaseModifierAsync(CancellationToken token)
        {
            _tuneModifier = 0;
            float progress = 0;
            while (!token.IsCancellationRequested || progress < _modifierTime)
            {
                progress += Time.deltaTime;
                // With _modifierTime 5, after 2.5 seconds the curve is read at 0.5.
                _tuneModifier = _modifierCurve.Evaluate(progress / _modifierTime);
                await UniTask.Yield(token);
            }
        }

        private void EndModifierTask()
        {
            _tuneCts.Cancel();
            _tuneCts.Dispose();
            _tuneCts = null;
        }

        private void UpdateSlider()
        {
            _slider.value = Tune;
        }

        private void MakeInvisible()
        {
            _sliderBackground.color = new Color(1, 1, 1, 0);
            _sliderHandle.color = new Color(1, 1, 1, 0);
        }

        private async void FadeInSlider()
        {
            if (IsTurnedOn)
                return;
            IsTurnedOn = true;
            float progress = 0;
            // Alpha follows _fadeCurve over _fadeTime seconds of scaled time, so the fade halts
            // while Time.timeScale is 0.
            while (progress < _fadeTime)
            {
                progress += Time.deltaTime;
                var alpha = _fadeCurve.Evaluate(progress / _fadeTime);
                _sliderBackground.color = new Color(1, 1, 1, alpha);
                _sliderHandle.color = new Color(1, 1, 1, alpha);
                await UniTask.Yield();
            }

            // Sets full opacity because the last step can overshoot the curve's end.
            _sliderBackground.color = new Color(1, 1, 1, 1);
            _sliderHandle.color = new Color(1, 1, 1, 1);
        }

        public void SetChannelVolume(int channel, float volume)
        {
            if (!IsTurnedOn)
            {
                AudioSources[channel].volume = 0;
            }
            else
            {
                // The AudioSources index comes from each satellite's Channel, so the list needs an
                // entry for every channel used. A strength of 1 gives a volume of 0.5.
                AudioSources[channel].volume = volume * 0.5f;
            }
        }

        public void SetNoiseVolume(float volume)
        {
            if (!IsTurnedOn)
            {
                _noiseSource.volume = 0;
            }
            else
            {
                // An input of 1 gives a noise volume of 0.4.
                _noiseSource.volume = volume * NOISE_COEFFICIENT;
            }
        }

        public void Tick()
        {
            if (!IsTurnedOn)
                return;
            _tickSource.PlayOneShot(_tickSound);
        }
    }
}
