/*
 * Provides a static instance, set in Awake, that shows or hides the spacebar prompt and toggles
 * the pause menu.
 */
using Code.Input;
using UnityEngine;

namespace Code
{
    public class UiService : MonoBehaviour
    {
        private static UiService _instance;

        [SerializeField] private GameObject _spacebar;
        [SerializeField] private GameObject _pauseMenu;
        public static UiService Instance => _instance;


        void Awake()
        {
            _instance = this;
        }


        public void SetSpacebarState(bool enable)
        {
              _spacebar.SetActive(enable);
        }

        public void SetPauseState(bool enable)
        {
            _pauseMenu.SetActive(enable);
            if (enable)
            {
                CursorService.Display();
                CursorService.Unlock();
                // A time scale of 0 makes Time.deltaTime 0, so the radio fade and tuning ramp stop
                // advancing. AudioListener.pause keeps audio silent until the game is unpaused.
                Time.timeScale = 0.0f;
                AudioListener.pause = true;
            }
            else
            {
                CursorService.Hide();
                CursorService.Lock();
                Time.timeScale = 1f;
                AudioListener.pause = false;
            }
        }
    }
}
