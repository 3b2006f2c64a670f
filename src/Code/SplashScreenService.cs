/*
 * Waits five seconds after Awake, then loads the FieldTest scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code
{
    public class SplashScreenService : MonoBehaviour
    {
        private async void Awake()
        {
            await Awaitable.WaitForSecondsAsync(5);
            SceneManager.LoadSceneAsync("FieldTest");
        }
    }
}
