/*
 * At scene start, unpauses the game, then blocks turning the radio on and hides the spacebar
 * prompt for five seconds before enabling both.
 */
using System;
using Code.Input;
using UnityEngine;

namespace Code
{
    public class FieldService : MonoBehaviour
    {
        private async void Start()
        {
            UiService.Instance.SetPauseState(false);
            UserInputService.Instance.SetRadioTurnState(false);
            UiService.Instance.SetSpacebarState(false);
            await Awaitable.WaitForSecondsAsync(5);
            UserInputService.Instance.SetRadioTurnState(true);
            UiService.Instance.SetSpacebarState(true);
        }
    }
}
