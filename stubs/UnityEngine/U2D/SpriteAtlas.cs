// Stand-in for Unity's engine (UnityEngine.U2D): the namespace, which src/ names in a using line.
namespace UnityEngine.U2D
{
}
