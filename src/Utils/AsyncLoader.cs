/*
 * Saves the game if a persistence socket is set, swaps the menu for a loading screen, then loads a
 * scene asynchronously while driving a progress slider from a coroutine.
 */
using System.Collections;
using DataPersistance;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Utils
{
    public class AsyncLoader : MonoBehaviour
    {
        [SerializeField]
        private DataPersistanceManagerSocket dataPersistanceManagerSocket;
        [SerializeField]
        private GameObject loadingScreen;
        [SerializeField]
        private GameObject menuScreen;
        [SerializeField]
        private Slider loadingSlider;
        private bool _isLoading;

        public void LoadScene(int sceneId) {
            // Blocks a second load while one is running.
            if (_isLoading) {
                return;
            }

            if (dataPersistanceManagerSocket != null)
            {
                dataPersistanceManagerSocket.Instance.SaveGame();
            }

            loadingScreen.SetActive(true);
            menuScreen.SetActive(false);
            _isLoading = true;
            StartCoroutine(LoadSceneAsync(sceneId));
        }


        private IEnumerator LoadSceneAsync(int sceneId) {
            AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneId);

            while (!loadOperation.isDone) {
                // Unity reports load progress only up to 0.9 until the scene activates, so it is
                // rescaled to 0..1; for example, 0.45 shows as 0.5.
                float progress = Mathf.Clamp01(loadOperation.progress / 0.9f);
                loadingSlider.value = progress;
                yield return null;
            }

            _isLoading = false;
        }
    }
}
