/*
 * G toggles grab mode. Entering it freezes the rover by disabling its movement script, zeroing its
 * velocities and making it kinematic, and locks the cursor; leaving it restores both. While the
 * mode is active, the Horizontal axis yaws armBase, Vertical pitches armJoint, and E removes one
 * regolith sample near clawTip and updates the count on questUI. At totalRegoliths,
 * FinishCollection unfreezes the rover, moves the player to exitPosition, unlocks the player's
 * controls, completes the quest step and fires onCollectionComplete.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoverGrabber : MonoBehaviour
{
    [Header("Связи с луноходом")]
    public MonoBehaviour roverMovement;
    public Rigidbody roverRb;
    
    [Header("Части крабера")]
    public Transform armBase;         
    public Transform armJoint;        
    public Transform clawTip;         
    public LayerMask regolithLayer;   

    [Header("Настройки")]
    public float rotateSpeed = 60f;
    public float grabRadius = 0.5f;
    public int totalRegoliths = 5;

    [Header("Звук и Квест")]
    public AudioSource audioSource;   
    public AudioClip grabSound;       
    public QuestDirector director;    
    public QuestUI questUI;

    [Header("Возврат игрока")]
    public FPSController player;      
    public Transform exitPosition;    

    [Header("СОБЫТИЯ (Что сделать после сбора)")]
    [Tooltip("Вызывается, когда собран последний грунт. Сюда можно повесить включение деда, запуск диалога и т.д.")]
    public UnityEvent onCollectionComplete;

    private bool isActive = false;
    private int grabCount = 0;

    void Update()
    {
        // Клавиша активации — G
        if (Input.GetKeyDown(KeyCode.G))
        {
            // Checked every frame before the active test, so the same key both enters and leaves
            // grab mode.
            ToggleGrabber();
        }

        if (!isActive) return;

        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        if (armBase != null)
            armBase.Rotate(Vector3.up, h * rotateSpeed * Time.deltaTime, Space.Self);

        if (armJoint != null)
            armJoint.Rotate(Vector3.right, v * rotateSpeed * Time.deltaTime, Space.Self);

        if (Input.GetKeyDown(KeyCode.E))
        {
            TryGrab();
        }
    }

    void ToggleGrabber()
    {
        isActive = !isActive;

        if (isActive)
        {
            // Замораживаем луноход
            if (roverMovement != null) roverMovement.enabled = false;
            if (roverRb != null) 
            {
                roverRb.linearVelocity = Vector3.zero;
                roverRb.angularVelocity = Vector3.zero;
                // Кинематика держит луноход на месте: без RoverController (его гравитации) подвеска поднимает корпус.
                roverRb.isKinematic = true;
            }
            
            // Захватываем курсор
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            if (roverMovement != null) roverMovement.enabled = true;
            // Leaving grab mode restores physics without setting any velocity, so the rover starts
            // from rest.
            if (roverRb != null) roverRb.isKinematic = false;
            
            // Возвращаем обычный курсор
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    void TryGrab()
    {
        if (clawTip == null) return;

        // Only colliders on regolithLayer are found; an empty mask finds none.
        Collider[] touching = Physics.OverlapSphere(clawTip.position, grabRadius, regolithLayer);

        if (touching.Length > 0)
        {
            // Takes one sample per press, even if several are touching the claw.
            Destroy(touching[0].gameObject);

            if (audioSource != null && grabSound != null)
                audioSource.PlayOneShot(grabSound);

            grabCount++;

            if (questUI != null)
                questUI.SetStep("Соберите грунт", $"Соберите образцы: {grabCount} / {totalRegoliths}", false);

            Debug.Log($"Собрано: {grabCount}/{totalRegoliths}");

            // The quest is told only here, when the count reaches totalRegoliths; each earlier
            // grab just updates questUI.
            if (grabCount >= totalRegoliths)
            {
                FinishCollection();
            }
        }
    }

    void FinishCollection()
    {
        Debug.Log("Сбор завершен! Возвращаем игрока.");
        
        // Ends arm control without going through ToggleGrabber, so the next G press enters grab
        // mode again.
        isActive = false;
        
        // 1. Включаем луноход
        if (roverMovement != null) roverMovement.enabled = true;
        if (roverRb != null) roverRb.isKinematic = false;

        // 2. Телепортируем игрока и включаем его управление
        if (player != null)
        {
            if (exitPosition != null)
            {
                CharacterController cc = player.GetComponent<CharacterController>();
                // A CharacterController moves its own transform, so it is switched off around the
                // teleport and switched back on afterwards.
                if (cc != null) cc.enabled = false;

                player.transform.position = exitPosition.position;
                player.transform.rotation = exitPosition.rotation;
                
                if (cc != null) cc.enabled = true;
            }

            player.SetMovementLocked(false);
            player.SetLookLocked(false);
        }

        // 3. Захватываем курсор
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // 4. Оповещаем квест
        if (director != null)
        {
            // CompleteStep does nothing unless the director currently has an active step.
            director.CompleteStep();
        }

        // 5. Запускаем пользовательские события (Диалоги, активация дедушки и т.д.)
        onCollectionComplete?.Invoke();
    }
}
