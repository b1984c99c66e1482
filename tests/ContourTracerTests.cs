/*
 * Traces small text pictures with ContourTracer and checks three things: how many outer and inner
 * contours it finds, the points of some contours in order, and MaxContourLength, the largest point
 * count. Trace builds the bitmap with cleared padding through BinaryBitmapTests.FromRows. Points
 * unboxes the ArrayList of a contour into a Point array for comparison.
 */
using System.Collections;
using System.Drawing;
using Snakes.ImageHandling;
using Xunit;


namespace Snakes.Tests
{
  public class ContourTracerTests
  {
    private static ContourTracer Trace(params string[] rows)
    {
      ContourTracer tracer = new ContourTracer();
      tracer.AssignBitmap(BinaryBitmapTests.FromRows(0, rows));
      tracer.FindContours();
      return tracer;
    }

    private static Point[] Points(ArrayList contour)
    {
      return (Point[])contour.ToArray(typeof(Point));
    }


    [Fact]
    public void FindsTheOuterAndInnerContoursOfEachRegion()
    {
      ContourTracer tracer = Trace(
        "............",
        ".#####..##..",
        ".#...#..##..",
        ".#####......",
        "............",
        "....#.......",
        "............");

      // The outer contours belong to the ring, the 2x2 block and the lone pixel, and the only
      // inner contour is the hole of the ring. The outline of the ring has 5 + 5 + 1 + 1 = 12
      // pixels, the expected maximum.
      Assert.Equal(3, tracer.OuterContours.Count);
      Assert.Single(tracer.InnerContours);
      Assert.Equal(12, tracer.MaxContourLength);
    }

    [Fact]
    public void RectangleContourListsItsBorderPixelsOnceClockwise()
    {
      ContourTracer tracer = Trace(
        "......",
        ".###..",
        ".###..",
        ".###..",
        "......");

      // Only the 8 border pixels of the 3x3 block are listed, starting at its top-left pixel and
      // running right along the top, which is clockwise when y grows downwards; the centre (2, 2)
      // is no contour point.
      Assert.Equal(new Point[] {
        new Point(1, 1), new Point(2, 1), new Point(3, 1), new Point(3, 2),
        new Point(3, 3), new Point(2, 3), new Point(1, 3), new Point(1, 2) },
        Points((ArrayList)tracer.OuterContours[0]));
      Assert.Empty(tracer.InnerContours);
      Assert.Equal(8, tracer.MaxContourLength);
    }

    [Fact]
    public void RingHasOneOuterAndOneInnerContour()
    {
      ContourTracer tracer = Trace(
        ".........",
        ".#######.",
        ".#######.",
        ".##...##.",
        ".##...##.",
        ".##...##.",
        ".#######.",
        ".#######.",
        ".........");

      Assert.Single(tracer.OuterContours);
      Assert.Single(tracer.InnerContours);
      // The 7x7 outline has 7 * 4 - 4 = 24 pixels. The inner contour runs over the 5x5 layer
      // around the 3x3 hole, which is 16 pixels.
      Assert.Equal(24, tracer.MaxContourLength);
      // The hole is traced from the region pixel left of it, heading down first.
      Assert.Equal(new Point[] {
        new Point(2, 3), new Point(2, 4), new Point(2, 5), new Point(2, 6), new Point(3, 6), new Point(4, 6),
        new Point(5, 6), new Point(6, 6), new Point(6, 5), new Point(6, 4), new Point(6, 3), new Point(6, 2),
        new Point(5, 2), new Point(4, 2), new Point(3, 2), new Point(2, 2) },
        Points((ArrayList)tracer.InnerContours[0]));
    }

    [Fact]
    public void LineIsTracedThereAndBackAndALonePixelIsOnePoint()
    {
      ContourTracer tracer = Trace(
        "........",
        ".####...",
        "........",
        "......#.",
        "........");

      Assert.Equal(2, tracer.OuterContours.Count);
      // A line one pixel wide is walked out and back, so its end pixels appear once and the middle
      // ones twice, giving 6 points. The line comes before the pixel of row 3 in the list.
      Assert.Equal(new Point[] {
        new Point(1, 1), new Point(2, 1), new Point(3, 1), new Point(4, 1), new Point(3, 1), new Point(2, 1) },
        Points((ArrayList)tracer.OuterContours[0]));
      Assert.Equal(new Point[] { new Point(6, 3) }, Points((ArrayList)tracer.OuterContours[1]));
      Assert.Equal(6, tracer.MaxContourLength);
    }

    [Fact]
    public void PixelsTouchingOnlyAtACornerAreTwoContours()
    {
      ContourTracer tracer = Trace(
        ".....",
        ".#...",
        "..#..",
        ".....");

      // Pixels that touch only diagonally are not joined into one region here, so each pixel is
      // its own contour of length 1.
      Assert.Equal(2, tracer.OuterContours.Count);
      Assert.Empty(tracer.InnerContours);
      Assert.Equal(1, tracer.MaxContourLength);
    }
  }
}
