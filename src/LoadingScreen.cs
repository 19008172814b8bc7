/*
 * Moves the game to another scene by way of the loading scene named in GameCoordinator. The
 * loading scene is put up first and drawn for a frame, then the requested scene is loaded. Menus
 * that lead here leave the game paused, so time is set running again before the requested scene
 * loads; anything in that scene that pauses still wins. The steps run as a singleton coroutine,
 * which keeps going across the scene loads and whatever the time scale is.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using yaSingleton;

[CreateAssetMenu(fileName = "LoadingScreen", menuName = "Systems/LoadingScreen")]
public class LoadingScreen : Singleton<LoadingScreen>
{
    public void Show(string sceneName)
    {
        StartCoroutine(LoadSceneThroughLoadingScene(sceneName));
    }

    private IEnumerator LoadSceneThroughLoadingScene(string sceneName)
    {
        SceneManager.LoadScene(GameCoordinator.Instance.loadingSceneName);

        // A scene load takes effect at the end of the frame, so this waits one frame: the loading
        // scene is then up, and it stays on screen while the requested scene loads.
        yield return null;

        Time.timeScale = 1;
        SceneManager.LoadScene(sceneName);
    }
}
