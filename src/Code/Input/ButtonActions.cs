/*
 * Button handlers that reset the satellite counter and reload the FieldTest scene, or quit the
 * application.
 */
using Code.Sattelite;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code.Input
{
    public class ButtonActions : MonoBehaviour
    {
        public void RestartGame()
        {
            SatelliteCounter.Instance.ResetCounter();
            SceneManager.LoadScene("FieldTest");
        }

        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
