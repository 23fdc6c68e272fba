/*
 * Swaps the materials of a set of renderers to match GameSettings.EffectiveTessellation, on enable
 * and whenever GameSettings.Applied fires. A positive level gets this component's own copy of the
 * tessellated material with its factor set by level. Otherwise the standard material is restored.
 * The copy is destroyed with the component.
 */
using UnityEngine;

namespace JamSettings
{
    /// <summary>
    /// Переключает материал детали по уровню тесселяции:
    ///  - уровень 0 -> обычный материал (<see cref="standardMaterial"/>);
    ///  - уровни 1/2 -> тесселлированная копия (<see cref="tessellatedMaterial"/>)
    ///    с фактором <see cref="lowFactor"/>/<see cref="highFactor"/>.
    ///
    /// Достаточно повесить этот скрипт на деталь, прописать 2 ссылки на материалы
    /// и проставить факторы под текстуру.
    /// </summary>
    public class TessellationSwitcher : MonoBehaviour
    {
        [Tooltip("Если пусто, берутся все Renderer на этом объекте и его детях.")]
        public Renderer[] renderers;

        public Material standardMaterial;
        public Material tessellatedMaterial;

        [Tooltip("Reference-имя Float-параметра с фактором тесселяции в Shader Graph "
                 + "(смотри в Graph Inspector, Node Settings > Reference). Обычно _Tessellation_Factor.")]
        public string factorProperty = "_Tessellation_Factor";

        public float lowFactor = 4f;
        public float highFactor = 12f;

        private Material _tessInstance;

        private void OnEnable()
        {
            // Subscribing before the immediate Apply keeps later settings changes in sync, and
            // OnDisable unsubscribes so a disabled object is left alone.
            GameSettings.Applied += Apply;
            Apply();
        }

        private void OnDisable()
        {
            GameSettings.Applied -= Apply;
        }

        private void OnDestroy()
        {
            if (_tessInstance != null)
            {
                // The copy belongs to this component; renderers only reference it through
                // sharedMaterial.
                Destroy(_tessInstance);
            }
        }

        private void Apply()
        {
            if (renderers == null || renderers.Length == 0)
            {
                // Filled once and then kept, so children added later are not picked up.
                renderers = GetComponentsInChildren<Renderer>();
            }

            int level = GameSettings.EffectiveTessellation;

            if (level > 0 && tessellatedMaterial != null)
            {
                if (_tessInstance == null)
                {
                    // Made once and reused, so changing the factor never alters the tessellated
                    // asset itself.
                    _tessInstance = new Material(tessellatedMaterial);
                }
                if (_tessInstance.HasProperty(factorProperty))
                {
                    // With the defaults, level 1 gives 4 and level 2 or above gives 12.
                    _tessInstance.SetFloat(factorProperty, level >= 2 ? highFactor : lowFactor);
                }
                foreach (Renderer r in renderers)
                {
                    if (r != null)
                    {
                        r.sharedMaterial = _tessInstance;
                    }
                }
            }
            else if (standardMaterial != null)
            {
                foreach (Renderer r in renderers)
                {
                    if (r != null)
                    {
                        r.sharedMaterial = standardMaterial;
                    }
                }
            }
        }
    }
}
