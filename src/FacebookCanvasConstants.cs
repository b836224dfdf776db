/// <summary>
/// Fixed screen and layout sizes kept as static fields. Because currentHeight returns
/// defaultHeight, heightDiff evaluates to 0.
/// </summary>
public class FacebookCanvasConstants
{
  public static int defaultWidth = 1024;
  public static int defaultHeight = 768;

  public static int canvasHeight = 934;

  public static float fullScreenWindowY = 520f;

  public static float topBarY = 934f;
  public static float topBarBGHeight = 80f;

  public static int heightDiff
  {
    get
    {
      return currentHeight - defaultHeight;
    }
  }

  public static int currentHeight
  {
    get
    {
      return defaultHeight;
    }
  }
}
