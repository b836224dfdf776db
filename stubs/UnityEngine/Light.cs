// Stand-in for Unity's engine (UnityEngine): Light, switched on and off (nothing is lit).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
    }
}
