/*
 * Checks whether a photo's longer side exceeds a limit and, if so, computes smaller dimensions
 * that keep the aspect ratio.
 */
using System;

namespace zalbeRex.Helpers
{
  public static class PhotoHelper
  {
    public static bool DoesPhotoRequireScaling(int maxLargestSide, int originalWidth, int originalHeight, out int newWidth, out int newHeight)
    {
      bool isPhotoScalingRequired = false;

      // Square photos count as landscape and are checked on width.
      bool isPortrait = originalHeight > originalWidth;

      if (isPortrait && originalHeight > maxLargestSide)
      {
        newHeight = maxLargestSide;

        decimal scale = Decimal.Divide(maxLargestSide, originalHeight);
        // Decimal math and then truncation: 4000x3000 with a limit of 1000 gives 1000x750.
        newWidth = (int)(scale * originalWidth);

        isPhotoScalingRequired = true;
      }
      else if (!isPortrait && originalWidth > maxLargestSide)
      {
        newWidth = maxLargestSide;

        decimal scale = Decimal.Divide(maxLargestSide, originalWidth);
        newHeight = (int)(scale * originalHeight);

        isPhotoScalingRequired = true;
      }
      else
      {
        // Zero sizes signal that the original dimensions should be kept.
        newWidth = 0;
        newHeight = 0;
      }

      return isPhotoScalingRequired;
    }
  }
}
