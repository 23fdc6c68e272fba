/*
 * Thin wrappers over SceneManager.LoadScene for loading by build index, by name, the next build
 * scene, or the active scene again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour {
    public void LoadSceneByIndex(int sceneIndex) {
        SceneManager.LoadScene(sceneIndex);
    }

    public void LoadSceneByName(string sceneName) {
        SceneManager.LoadScene(sceneName);
    }

    public void LoadNextScene() {
        // After the last scene in the build list comes the first one again.
        int nextSceneIndex = (SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings;
        // With three scenes in the build list, the active index 2 gives (2 + 1) % 3 = 0, the first
        // scene.
        SceneManager.LoadScene(nextSceneIndex);
    }

    public void ReloadCurrentScene() {
        // Reloading uses the build index, so the active scene is loaded fresh from the build list.
        int currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(currentSceneIndex);
    }
}
