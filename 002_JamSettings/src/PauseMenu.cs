/*
 * Escape toggles pause by setting timeScale, showing the menu object and freeing the cursor.
 * Resuming locks the cursor again. Escape is skipped when the settings menu has already used it
 * this frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Меню паузы — подключается к Managers
/// </summary>
public class PauseMenu : MonoBehaviour
{
    [Header("Объект меню паузы")]
    [SerializeField] private GameObject pauseMenuObject;
    
    private bool isPaused = false;

    private void Start()
    {
        if (pauseMenuObject != null)
        {
            pauseMenuObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !JamSettings.SettingsMenuUI.EscapeHandledThisFrame)
        {
            TogglePause();
        }
    }

    private void TogglePause()
    {
        isPaused = !isPaused;
        
        // Update still runs at timeScale 0, so Escape can unpause.
        Time.timeScale = isPaused ? 0f : 1f;
        
        if (pauseMenuObject != null)
        {
            // The menu flips its own active state. Hiding it in Start keeps it in step with
            // isPaused.
            pauseMenuObject.SetActive(!pauseMenuObject.activeSelf);
        }

        if (isPaused)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return;
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void OnDisable()
    {
        // If disabled while paused, time is restored so the scene does not stay frozen.
        if (isPaused)
        {
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
