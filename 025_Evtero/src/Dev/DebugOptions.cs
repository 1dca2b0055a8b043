/*
 * Holds debug switches and colors as public static fields with no locking, shared by all code in
 * the process. The bool flags start false and TargetObject starts null. The five default colors
 * and the three object-keyed color dictionaries are created once, when the class is first used.
 * Nothing in this class reads or changes these fields.
 */
using System.Collections.Generic;


namespace Evtero.Dev
{
  public static class DebugOptions
  {

    public static bool DrawBounds;
    public static bool DrawTouchArea;
    public static bool DrawLayoutArea;
    public static bool DisableEffectProgram;
    public static bool DisableBatchState;
    public static bool MarkTransformedSprites;
    public static bool MarkTransformedText;
    public static bool DisableDisposeTracker;
    public static bool SlowStackTraceDisposeTracker;
    public static bool WireFrame;
    public static Color DefaultBoundsColor = new Color(255, 255, 0, 128, true);
    public static Color DefaultTouchAreaColor = new Color(255, 155, 155, 155, true);
    public static Color DefaultLayoutAreaColor = new Color(255, 255, 0, 128, true);
    public static Color DefaultTransformedSpritesColor = new Color(255, 255, 255, 128, true);
    public static Color DefaultTransformedTextColor = new Color(255, 255, 255, 128, true);
    public static Dictionary<object, Color> BoundsColors = new Dictionary<object, Color>();
    public static Dictionary<object, Color> TouchAreaColors = new Dictionary<object, Color>();
    public static Dictionary<object, Color> LayoutAreaColors = new Dictionary<object, Color>();
    public static object TargetObject;
  }
}
