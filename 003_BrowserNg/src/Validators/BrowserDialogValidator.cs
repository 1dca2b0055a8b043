/*
 * Static checks that throw on invalid dialog settings. Validate covers the bounds and the dim
 * level, while ValidateColor is a separate check that a string is a #RRGGBB color.
 */
using System;
using System.Text.RegularExpressions;
using Browser.Ng.Dialogs;
using Browser.Ng.Models;

namespace Browser.Ng.Validators
{
  public static class BrowserDialogValidator
  {
    /// <summary>
    /// The value must be exactly '#' plus six hex digits: "#1A2b3C" passes, while "#FFF" and
    /// "1A2B3C" fail.
    /// </summary>
    static readonly Regex HexColorPattern = new Regex("^#[A-Fa-f0-9]{6}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static void Validate(IBrowserDialog dialog)
    {
      ValidateBounds(dialog.Bounds);
      ValidateDim(dialog.Dim);
    }

    public static void ValidateBounds(Rectangle bounds)
    {
      if (bounds == null)
        throw new InvalidOperationException("Dialog's Bounds is not specified");

      // Only minimum sizes are checked; Left and Top may take any value, including negatives.
      if (bounds.Width < 1)
        throw new InvalidOperationException("Dialog's Width cannot be less than 1");

      if (bounds.Height < 1)
        throw new InvalidOperationException("Dialog's Height cannot be less than 1");
    }

    public static void ValidateDim(float dim)
    {
      // The range is inclusive, so 0 and 1 pass and 1.01 throws.
      if (dim < 0.0f || dim > 1.0f)
        throw new ArgumentOutOfRangeException("dim", "Dim must be in range [0,1]");
    }

    public static void ValidateColor(string color)
    {
      // Null or empty input gets ArgumentException, which is distinct from the FormatException
      // thrown for a non-empty bad value.
      if (string.IsNullOrEmpty(color))
        throw new ArgumentException("Dialog's BackgroundColor cannot be null or empty");

      if (!HexColorPattern.IsMatch(color))
        throw new FormatException("Wrong hex color value: '" + color + "'");
    }
  }
}
