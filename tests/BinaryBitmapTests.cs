/*
 * Checks BinaryBitmap against pictures built from text rows: single bit operations, the border and
 * padding bits, the bounding box counted in byte columns, and the morphology passes, which are
 * compared with a plain 3x3 neighbourhood worked out from the same rows. FromRows builds a bitmap
 * under Lock and Bits reads one back under Lock into an array indexed [x, y]. The passes
 * themselves are called while unlocked, as the example program does. The contour tests build their
 * pictures with FromRows as well.
 */
using System;
using System.Drawing;
using Snakes.ImageHandling;
using Xunit;


namespace Snakes.Tests
{
  public class BinaryBitmapTests
  {
    /// <summary>
    /// A bitmap with a bit set for each '#' of the rows; the row padding is cleared (0) or set (1).
    /// </summary>
    public static BinaryBitmap FromRows(int padding, params string[] rows)
    {
      // The width comes from the first row, so every row is expected to have that length.
      BinaryBitmap bitmap = new BinaryBitmap(rows[0].Length, rows.Length);
      bitmap.Lock();
      bitmap.Clear(padding);
      // Clear sets every bit, pixels and padding alike, to the padding value, so with padding 1
      // each '.' has to be reset here or it would stay set.
      for(int y = 0; y < rows.Length; ++y)
        for(int x = 0; x < rows[y].Length; ++x)
          if(rows[y][x] == '#')
            bitmap.SetBit(x, y);
          else
            bitmap.ResetBit(x, y);
      bitmap.Unlock();
      return bitmap;
    }

    private static bool[,] Bits(BinaryBitmap bitmap)
    {
      // Indexed [x, y], the same way as the expected arrays built in the tests.
      bool[,] bits = new bool[bitmap.Bmp.Width, bitmap.Bmp.Height];
      bitmap.Lock();
      for(int y = 0; y < bitmap.Bmp.Height; ++y)
        for(int x = 0; x < bitmap.Bmp.Width; ++x)
          bits[x, y] = bitmap.CheckBit(x, y);
      bitmap.Unlock();
      return bits;
    }


    [Fact]
    public void BitsAreSetResetToggledAndChecked()
    {
      using(BinaryBitmap bitmap = new BinaryBitmap(20, 6))
      {
        bitmap.Lock();
        bitmap.Clear(0);
        // Bit 9 is set and then toggled off, bit 10 is set and then reset, and bit 11 is toggled
        // on from clear, so only (11, 2) is left set; (11, 1) shows that the row above is
        // untouched.
        bitmap.SetBit(9, 2);
        bitmap.SetBit(10, 2);
        bitmap.ResetBit(10, 2);
        bitmap.ToggleBit(11, 2);
        bitmap.ToggleBit(9, 2);
        Assert.False(bitmap.CheckBit(9, 2));
        Assert.False(bitmap.CheckBit(10, 2));
        Assert.True(bitmap.CheckBit(11, 2));
        Assert.False(bitmap.CheckBit(11, 1));

        // The border here is x 0 and 19 and y 0 and 5, while the inner column 18 stays clear;
        // ResetBorderBits must then clear the border without touching the inner bit (11, 2).
        bitmap.SetBorderBits();
        Assert.True(bitmap.CheckBit(19, 3) && bitmap.CheckBit(0, 3) && bitmap.CheckBit(7, 0) && bitmap.CheckBit(7, 5));
        Assert.False(bitmap.CheckBit(18, 3));
        bitmap.ResetBorderBits();
        Assert.False(bitmap.CheckBit(19, 3) || bitmap.CheckBit(0, 3) || bitmap.CheckBit(7, 0) || bitmap.CheckBit(7, 5));
        Assert.True(bitmap.CheckBit(11, 2));

        // (31, 5) lies past the 20 pixels of the row, so Clear(1) is expected to set the row
        // padding too, and CheckBit to read it.
        bitmap.Clear(1);
        Assert.True(bitmap.CheckBit(0, 0) && bitmap.CheckBit(19, 5) && bitmap.CheckBit(31, 5));
        bitmap.Unlock();
      }
    }

    [Fact]
    public void BoundingBoxCountsByteColumnsAndGrowsByOne()
    {
      using(BinaryBitmap bitmap = new BinaryBitmap(64, 16))
      {
        bitmap.Lock();
        bitmap.Clear(0);
        bitmap.SetBit(20, 5);
        bitmap.SetBit(41, 9);
        // Worked example: x 20 and x 41 fall into byte columns 2 and 5, on rows 5 and 9; grown by
        // one on each side this gives left 1, top 4, right 5 + 1 + 1 = 7 and bottom 9 + 1 + 1 =
        // 11, with right and bottom exclusive.
        bitmap.CalcBoundingBox();
        Assert.Equal(Rectangle.FromLTRB(1, 4, 7, 11), bitmap.ForeGroundRectangle);

        bitmap.Clear(1);
        // With every bit set, growing by one would pass the edges, but the box is expected to stay
        // within the 8 byte columns and 16 rows of the 64 by 16 bitmap.
        bitmap.CalcBoundingBox();
        Assert.Equal(Rectangle.FromLTRB(0, 0, 8, 16), bitmap.ForeGroundRectangle);
        bitmap.Unlock();
      }
    }

    [Fact]
    public void OpeningRemovesSpecksAndClosingFillsHoles()
    {
      string[] rows = {
        "................",
        ".#######.......#",
        ".#######........",
        ".###.###....#...",
        ".#######........",
        ".#######........",
        "................" };

      using(BinaryBitmap bitmap = FromRows(0, rows))
      {
        // Closing fills the one-pixel hole at (4, 3) and keeps the lone pixel at (12, 3).
        bitmap.Closing_Ones();
        bool[,] closed = Bits(bitmap);
        Assert.True(closed[4, 3]);
        Assert.True(closed[12, 3]);

        // Opening then drops the lone pixels at (12, 3) and at (15, 1) on the right border, while
        // the 7 by 5 block keeps its corners and does not grow into column 8.
        bitmap.Opening_Ones();
        bool[,] opened = Bits(bitmap);
        Assert.False(opened[12, 3]);
        Assert.False(opened[15, 1]);
        Assert.True(opened[4, 3] && opened[1, 1] && opened[7, 5]);
        Assert.False(opened[8, 3]);
      }
    }

    /// <summary>
    /// Each width takes another branch for the pixels past the last whole byte of the row.
    /// </summary>
    [Theory]
    [InlineData(17)]
    [InlineData(18)]
    [InlineData(20)]
    [InlineData(32)]
    public void ErosionAndDilationEqualAPlain3x3Reference(int width)
    {
      // Seeding with the width makes each case draw the same rows on every run; density 1.0 gives
      // a fully set picture and 0.15 a sparse one.
      Random random = new Random(width);

      foreach(double density in new double[] { 1.0, 0.8, 0.15 })
      {
        string[] rows = new string[9];
        for(int y = 0; y < rows.Length; ++y)
        {
          char[] row = new char[width];
          for(int x = 0; x < width; ++x)
            row[x] = random.NextDouble() < density ? '#' : '.';
          rows[y] = new string(row);
        }

        foreach(bool erode in new bool[] { true, false })
        {
          // The row padding is set; the passes must never take it for pixels.
          using(BinaryBitmap bitmap = FromRows(1, rows))
          {
            if(erode)
              bitmap.Erode_Ones();
            else
              bitmap.Dilate_Ones();
            bool[,] result = Bits(bitmap);

            // Only the inner pixels are computed; dilation spreads from them into the border too.
            bool[,] expected = new bool[width, rows.Length];
            // For erosion, an inner pixel stays set only when all nine pixels of its neighbourhood
            // are '#', and every border pixel ends up clear. For dilation, each inner '#' sets its
            // whole neighbourhood, so a set border pixel with no inner '#' beside it is expected
            // to end up clear.
            for(int y = 1; y < rows.Length - 1; ++y)
              for(int x = 1; x < width - 1; ++x)
              {
                bool all = true;
                for(int dy = -1; dy <= 1; ++dy)
                  for(int dx = -1; dx <= 1; ++dx)
                  {
                    all &= rows[y + dy][x + dx] == '#';
                    if(!erode && rows[y][x] == '#')
                      expected[x + dx, y + dy] = true;
                  }
                if(erode)
                  expected[x, y] = all;
              }

            Assert.Equal(expected, result);
          }
        }
      }
    }
  }
}
