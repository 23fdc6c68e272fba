using UnityEngine;

/// <summary>
/// Лунная гравитация на одном теле: встроенная гравитация выключается,
/// вместо неё каждый физический шаг прикладывается <see cref="Lunar.Gravity"/>.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class LunarBody : MonoBehaviour
{
    [Range(0.1f, 3f)]
    public float gravityScale = 1f;

    private Rigidbody _rb;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        // Built-in gravity must be off, otherwise both would act and the body would fall under
        // their sum.
        _rb.useGravity = false;
    }

    private void FixedUpdate()
    {
        // Acceleration mode ignores mass, so every body falls at G times gravityScale.
        _rb.AddForce(Lunar.Gravity * gravityScale, ForceMode.Acceleration);
    }
}
