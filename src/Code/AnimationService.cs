/*
 * Plays a fixed intro sequence by switching two cameras and several animation objects on and off
 * in timed stages, then loads the splash screen. The stages run in order: the far camera with the
 * first animation and question mark, the POV camera with the second and then the third animation,
 * and finally the far camera with the fifth animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Awaitable = UnityEngine.Awaitable;

namespace Code
{
    public class AnimationService : MonoBehaviour
    {
        [SerializeField]
        private GameObject _farCamera;
        [SerializeField]
        private GameObject _povCamera;
        [SerializeField]
        private GameObject _animation1;
        [SerializeField]
        private GameObject _animation2;
        [SerializeField]
        private GameObject _animation3;
        [SerializeField]
        private GameObject _animation5;
        [SerializeField]
        private GameObject _questionMark;

        private async void Start()
        {
            // Deactivate everything first so only the current stage's objects show, whatever state
            // they were saved in.
            _farCamera.SetActive(false);
            _povCamera.SetActive(false);
            _animation1.SetActive(false);
            _animation2.SetActive(false);
            _animation3.SetActive(false);
            _animation5.SetActive(false);
            _questionMark.SetActive(false);

            // Animation 1 - farCamera
            _farCamera.SetActive(true);
            _animation1.SetActive(true);
            _questionMark.SetActive(true);
            await Awaitable.WaitForSecondsAsync(4f);
            // The question mark appears only during the first stage.
            _questionMark.SetActive(false);

            // Animation 2 - povCamera
            _farCamera.SetActive(false);
            _animation1.SetActive(false);
            _povCamera.SetActive(true);
            _animation2.SetActive(true);
            await Awaitable.WaitForSecondsAsync(2f);

            // Animation 3 - povCamera
            _animation2.SetActive(false);
            _animation3.SetActive(true);
            await Awaitable.WaitForSecondsAsync(2f);

            // Animation 5 - farCamera
            _povCamera.SetActive(false);
            _farCamera.SetActive(true);
            _animation3.SetActive(false);
            _animation5.SetActive(true);
            await Awaitable.WaitForSecondsAsync(8f);

            // Loads the splash screen after 4 + 2 + 2 + 8 = 16 seconds of waits.
            SceneManager.LoadSceneAsync("SplashScreen");
        }
    }
}
