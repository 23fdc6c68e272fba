using UnityEngine;

/// <summary>
/// Лунная гравитация на одном месте.
/// </summary>
public static class Lunar
{
    /// <summary>Текущее g, м/с². Задаётся через <see cref="LunarGravitySettings"/>.</summary>
    public static float G = 1.62f;

    /// <summary>Вектор гравитации вниз мира величиной G.</summary>
    public static Vector3 Gravity => new Vector3(0f, -G, 0f);
}

/// <summary>
/// Задаёт лунную гравитацию раньше Awake остальных скриптов.
/// </summary>
[DefaultExecutionOrder(-200)]
public class LunarGravitySettings : MonoBehaviour
{
    /// <summary>
    /// Read once in Awake; later Inspector edits do not reach Lunar.G.
    /// </summary>
    [Tooltip("Лунная гравитация, м/с². Реальное значение 1.62. Можно ставить чуть больше, чтобы робот меньше парил.")]
    public float gravity = 1.62f;

    private void Awake()
    {
        // Execution order -200 makes this run before Awake of scripts at default order.
        Lunar.G = gravity;
    }
}
