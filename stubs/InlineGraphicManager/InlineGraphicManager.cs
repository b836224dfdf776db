// Stand-in for the inline graphics asset (InlineGraphicManager): the component that draws sprites inside text; looked up only.
using UnityEngine;

public class InlineGraphicManager : MonoBehaviour
{
}
