/*
 * When the player presses E within interactDistance of this object, it plays a one-time seated
 * sequence. The sequence completes the quest step and locks the player's movement. It also moves
 * the player to sitPosition, locks the cursor and narrows the camera's field of view.
 * loadingScreen is then shown for loadingTime seconds and replaced by pictureScreen. isSitting is
 * never cleared, so the sequence cannot run twice.
 */
using UnityEngine;
using System.Collections;

public class SitAndLoad : MonoBehaviour
{
    [Header("Связи")]
    public QuestDirector director;
    public FPSController player;
    public Camera playerCamera;       
    public Transform sitPosition;     

    [Header("3D Экраны")]
    public GameObject loadingScreen;      
    public GameObject pictureScreen;      

    [Header("Настройки")]
    public float interactDistance = 3f; 
    public float loadingTime = 3f;      
    public float focusFov = 40f;        
    private float originalFov = 70f;     

    private bool isSitting = false;

    void Start()
    {
        // Если камера не назначена в инспекторе, берем Camera.main
        if (playerCamera == null) playerCamera = Camera.main;
        if (playerCamera != null) originalFov = playerCamera.fieldOfView;

        if (loadingScreen != null) loadingScreen.SetActive(false);
        if (pictureScreen != null) pictureScreen.SetActive(false);
    }

    void Update()
    {
        if (isSitting) return;

        if (Input.GetKeyDown(KeyCode.E))
        {
            // The player must be strictly inside interactDistance, measured between the player's
            // transform and this object's.
            if (player != null && Vector3.Distance(player.transform.position, transform.position) < interactDistance)
            {
                StartCoroutine(SitRoutine());
            }
        }
    }

    IEnumerator SitRoutine()
    {
        // Set first, so further E presses are ignored both during and after the sequence.
        isSitting = true;

        if (director != null) director.CompleteStep();

        if (player != null)
        {
            player.SetMovementLocked(true);
            if (sitPosition != null)
            {
                player.transform.position = sitPosition.position;
                player.transform.rotation = sitPosition.rotation;
            }
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // ЭФФЕКТ ФОКУСИРОВКИ КАМЕРЫ
        if (playerCamera != null)
        {
            // A smaller field of view than the camera's own narrows the view, which reads as
            // zooming in.
            playerCamera.fieldOfView = focusFov; 
        }

        // ЭКРАН ЗАГРУЗКИ
        if (loadingScreen != null) loadingScreen.SetActive(true);
        if (pictureScreen != null) pictureScreen.SetActive(false);

        // ЗАДЕРЖКА (ПОВИСАНИЕ)
        yield return new WaitForSeconds(loadingTime);

        // ПОТОМ В ФОТО ЗОНУ
        if (loadingScreen != null) loadingScreen.SetActive(false);
        if (pictureScreen != null) pictureScreen.SetActive(true);
    }
}
