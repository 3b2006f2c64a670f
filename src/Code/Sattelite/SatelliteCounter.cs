/*
 * Counts switched-off satellites through a static instance set in Awake. When CheckWin finds that
 * the count has reached the serialized total, it loads the EndAnimation scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code.Sattelite
{
    public class SatelliteCounter : MonoBehaviour
    {
        private static SatelliteCounter _instance;
        [SerializeField] private int _allSatelliteCount;
        private int _satelliteCount;
        public static SatelliteCounter Instance => _instance;


        private void Awake()
        {
            _instance = this;
        }

        public void AddCounter()
        {
            _satelliteCount++;
        }

        bool AreAllSatellitesOff()
        {
            // Uses >=, so a count past the total still wins: with a total of 3, the third
            // AddCounter followed by CheckWin loads the scene.
            return _satelliteCount >= _allSatelliteCount;
        }

        public void CheckWin()
        {
            Debug.Log($"Checking Win -> {_satelliteCount}/{_allSatelliteCount}");
            
            if (AreAllSatellitesOff())
            {
                EndGame();
            }
        }

        private void EndGame()
        {
            SceneManager.LoadSceneAsync("EndAnimation");
        }

        public void ResetCounter()
        {
            _satelliteCount = 0;
        }
    }
}
