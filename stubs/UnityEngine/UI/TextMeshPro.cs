// Stand-in for TextMesh Pro's UI text (TMPro.TMP_Text, TextMeshProUGUI): no Unity engine can run here.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Holds its text (no font asset, so no glyph mesh).</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
