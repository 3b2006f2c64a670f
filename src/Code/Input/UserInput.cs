/*
 * Builds three input-action maps in code, Player, Radio and Game, binds their actions to keyboard
 * keys and exposes them grouped as PlayerActions, RadioActions and GameActions. Enable, Disable
 * and Dispose act on all three maps together, so this class offers no way to switch one map alone.
 */
using System;
using UnityEngine.InputSystem;

namespace Code.Input
{
    /// <summary>
    /// The actions of the game's input-actions asset, as Unity generates them: the Player map
    /// (Locomotion on W/A/S/D, TurnOff on Space), the Radio map (Tune on Q down and E up, TurnOn
    /// on Space) and the Game map (Pause on Escape).
    /// </summary>
    public class UserInput : IDisposable
    {
        private readonly InputActionMap _player = new InputActionMap("Player");
        private readonly InputActionMap _radio = new InputActionMap("Radio");
        private readonly InputActionMap _game = new InputActionMap("Game");

        public PlayerActions Player { get; }
        public RadioActions Radio { get; }
        public GameActions Game { get; }

        public UserInput()
        {
            var locomotion = _player.AddAction("Locomotion", InputActionType.Value);
            // Reads right minus left and up minus down, then normalizes: W and D held together
            // give about (0.71, 0.71).
            locomotion.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            Player = new PlayerActions(locomotion, _player.AddAction("TurnOff", InputActionType.Button, "<Keyboard>/space"));

            var tune = _radio.AddAction("Tune", InputActionType.Value);
            // Q reads -1 and E reads +1; holding both gives 0.
            tune.AddCompositeBinding("1DAxis")
                .With("Negative", "<Keyboard>/q")
                .With("Positive", "<Keyboard>/e");
            // Space is bound to both TurnOff and TurnOn; with all maps enabled together, one press
            // reaches both actions unless one of them is disabled by itself.
            Radio = new RadioActions(tune, _radio.AddAction("TurnOn", InputActionType.Button, "<Keyboard>/space"));

            Game = new GameActions(_game.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape"));
        }

        public void Enable()
        {
            // Enabling reads the keys already held, so a key down at that moment fires no callback
            // until it changes.
            _player.Enable();
            _radio.Enable();
            _game.Enable();
        }

        public void Disable()
        {
            _player.Disable();
            _radio.Disable();
            _game.Disable();
        }

        public void Dispose()
        {
            _player.Dispose();
            _radio.Dispose();
            _game.Dispose();
        }

        public class PlayerActions
        {
            public InputAction Locomotion { get; }
            public InputAction TurnOff { get; }

            public PlayerActions(InputAction locomotion, InputAction turnOff)
            {
                Locomotion = locomotion;
                TurnOff = turnOff;
            }
        }

        public class RadioActions
        {
            public InputAction Tune { get; }
            public InputAction TurnOn { get; }

            public RadioActions(InputAction tune, InputAction turnOn)
            {
                Tune = tune;
                TurnOn = turnOn;
            }
        }

        public class GameActions
        {
            public InputAction Pause { get; }

            public GameActions(InputAction pause)
            {
                Pause = pause;
            }
        }
    }
}
