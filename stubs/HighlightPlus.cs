// Stand-in for HighlightPlus, the outline renderer: HighlightEffect keeps what it is told to outline and how, so
// that a host can read it, and draws nothing.
using UnityEngine;

namespace HighlightPlus
{
    public enum QualityLevel { Medium }
    public enum Visibility { Normal, AlwaysOnTop }

    public class HighlightEffect : MonoBehaviour
    {
        public float fadeInDuration, fadeOutDuration, outline, glow;
        public bool outlineIndependent, highlighted;
        public QualityLevel outlineQuality;
        public Color outlineColor;
        public Visibility outlineVisibility;
        public Transform target;
        public Renderer[] renderers;
        public void SetTargets(Transform transform, Renderer[] renderers) { target = transform; this.renderers = renderers; }
        public void UpdateMaterialProperties() { }
    }
}
