// Stand-in for Unity's engine (UnityEngine): TextMesh, a 3D text component keeping its string, colour and font size (nothing is drawn).
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private int m_FontSize;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }
}
