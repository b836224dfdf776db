// Stand-in for Unity's engine (UnityEngine.Rendering): OpaqueSortMode, a camera's sorting setting.
namespace UnityEngine.Rendering
{
    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2
    }
}
