// Stand-in for Unity's engine (UnityEngine): TextRenderFlags, whether a text mesh is rendered.
namespace UnityEngine
{
    public enum TextRenderFlags
    {
        DontRender = 0,
        Render = 255
    }
}
