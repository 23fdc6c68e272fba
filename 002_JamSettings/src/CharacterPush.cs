/*
 * Pushes non-kinematic rigidbodies the character controller walks into, horizontally along its
 * move direction at pushPower.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class CharacterPush : MonoBehaviour
{
    [Tooltip("����, � ������� �������� ������� �������.")]
    public float pushPower = 2f;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Rigidbody rb = hit.collider.attachedRigidbody;

        if (rb == null || rb.isKinematic)
            return;

        // Hits from moving mostly downward, such as standing on the body, push nothing.
        if (hit.moveDirection.y < -0.3f)
            return;

        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);

        rb.linearVelocity = pushDir * pushPower;
    }
}
