using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Изображение с камеры ровера разом на монитор в мире и на весь кадр.
///
/// Камера ровера рисует в свою RenderTexture. Один и тот же кадр выводится в два места:
/// на материал монитора и на RawImage поверх всего.
///
/// RenderTexture создаётся в коде и при уничтожении удаляется. Клавиша полноэкранного
/// режима по умолчанию выключена; включи <see cref="useFullscreenKey"/>, если она нужна.
/// </summary>
public class RoverCameraFeed : MonoBehaviour
{
    public Camera roverCamera;

    [Header("Качество картинки")]
    public int width = 640;
    public int height = 360;
    public FilterMode filterMode = FilterMode.Bilinear;

    [Header("Монитор в мире")]
    public Renderer screenRenderer;

    [Tooltip("Имя свойства текстуры у материала монитора. HDRP/Unlit: _UnlitColorMap. HDRP/Lit: _BaseColorMap.")]
    public string textureProperty = "_UnlitColorMap";

    [Header("Полноэкранный режим")]
    public RawImage fullscreenImage;

    [Tooltip("По умолчанию выключено: F теперь фонарь (RoverOperator). Включи, если нужен полноэкранный режим на отдельной клавише.")]
    public bool useFullscreenKey = false;

    public KeyCode fullscreenKey = KeyCode.V;

    private RenderTexture _texture;
    private Material _screenMaterial;

    public RenderTexture Texture => _texture;

    private void Awake()
    {
        // Size is read once in Awake; later changes to width or height have no effect. 24 is the
        // depth buffer bit count.
        _texture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        _texture.name = "RoverFeed";
        _texture.filterMode = filterMode;
        _texture.Create();

        if (roverCamera != null) roverCamera.targetTexture = _texture;

        if (screenRenderer != null)
        {
            // Accessing material makes a per-renderer copy, so other monitors sharing it are
            // untouched.
            _screenMaterial = screenRenderer.material;
            if (_screenMaterial.HasProperty(textureProperty))
                _screenMaterial.SetTexture(textureProperty, _texture);
            else
                Debug.LogWarning($"[RoverCameraFeed] У материала монитора нет свойства {textureProperty}");
        }

        if (fullscreenImage != null)
        {
            fullscreenImage.texture = _texture;
            fullscreenImage.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Ignored while paused by timeScale zero.
        if (!useFullscreenKey || fullscreenImage == null || Time.timeScale <= 0f) return;
        if (Input.GetKeyDown(fullscreenKey)) SetFullscreen(!fullscreenImage.gameObject.activeSelf);
    }

    public void SetFullscreen(bool on)
    {
        if (fullscreenImage != null) fullscreenImage.gameObject.SetActive(on);
    }

    private void OnDestroy()
    {
        // Иначе камера остаётся привязана к текстуре, которой уже нет.
        if (roverCamera != null) roverCamera.targetTexture = null;
        if (_texture != null)
        {
            _texture.Release();
            Destroy(_texture);
        }
        // renderer.material создал копию материала — её нужно удалить вручную
        if (_screenMaterial != null) Destroy(_screenMaterial);
    }
}
