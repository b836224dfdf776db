/*
 * A UI Graphic that clears its mesh, so it draws nothing yet still counts as a raycast target.
 */
using UnityEngine.UI;

public class FCEmptyGraphic : Graphic
{
  protected override void OnPopulateMesh(VertexHelper vh)
  {
    vh.Clear();
  }
}
