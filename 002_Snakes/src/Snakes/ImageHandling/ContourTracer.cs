using System;
using System.Collections;
using System.Drawing;


namespace Snakes.ImageHandling
{
  public partial class ContourTracer
  {
    /// <summary>
    /// The source image, read but never written by the tracer.
    /// </summary>
    private BinaryBitmap unmodifiedRegion;
    /// <summary>
    /// Marks pixels already scanned or probed, so that each contour is started only once.
    /// </summary>
    private BinaryBitmap visitedRegion;
    private ArrayList innerContours;
    private ArrayList outerContours;
    private int maxContourLength;
    private static Size[] delta;

    public ArrayList InnerContours { get { return innerContours; } }
    public ArrayList OuterContours { get { return outerContours; } }
    public int MaxContourLength { get { return maxContourLength; } }


    public ContourTracer()
    {
      innerContours = new ArrayList();
      outerContours = new ArrayList();
    }


    /// <summary>
    /// The tracer keeps a reference to the caller's bitmap and does not copy it. visitedRegion has
    /// the same size and starts empty.
    /// </summary>
    public void AssignBitmap(BinaryBitmap bitmap)
    {
      unmodifiedRegion = bitmap;
      visitedRegion = new BinaryBitmap(unmodifiedRegion.Bmp.Width, bitmap.Bmp.Height);
      visitedRegion.Lock();
      visitedRegion.Clear(0);
      visitedRegion.Unlock();
      GC.KeepAlive(this);
    }

    public void FindContours()
    {
      innerContours.Clear();
      outerContours.Clear();
      DirectionalPoint dp = new DirectionalPoint();
      maxContourLength = 0;

      int width = unmodifiedRegion.Bmp.Width;
      int height = unmodifiedRegion.Bmp.Height;

      unmodifiedRegion.Lock();
      visitedRegion.Lock();

      bool inside;

      // The outermost rows and columns are skipped, so probes at +/-1 stay inside the image.
      for(int y = 1; y < height - 1; ++y)
      {
        inside = false;
        for(int x = 1; x < width - 1; ++x)
        {
          if(unmodifiedRegion.CheckBit(x, y))
          {
            // Entering a region at a pixel not yet visited starts a new outer contour.
            if(!inside && !visitedRegion.CheckBit(x, y))
            {
              // Hier: Startpunkt fuer aeussere Kontur gefunden:

              dp.Pixel.X = x;
              dp.Pixel.Y = y;
              dp.Delta = 0;

              TraceOuterContour(dp);

              maxContourLength =
                (maxContourLength >= ((ArrayList)outerContours[outerContours.Count - 1]).Count ?
                maxContourLength :
                ((ArrayList)outerContours[outerContours.Count - 1]).Count);
            }

            inside = true;
          }
          else
          {
            // Leaving a region into an unvisited background pixel starts an inner contour (hole)
            // traced from the last foreground pixel.
            if(inside && !visitedRegion.CheckBit(x, y))
            {
              // Hier: Startpunkt fuer innere Kontur gefunden:

              dp.Pixel.X = x - 1;
              dp.Pixel.Y = y;
              dp.Delta = 1;

              TraceInnerContour(dp);

              maxContourLength =
                (maxContourLength >= ((ArrayList)innerContours[innerContours.Count - 1]).Count ?
                maxContourLength :
                ((ArrayList)innerContours[innerContours.Count - 1]).Count);
            }

            inside = false;
          }

          visitedRegion.SetBit(x, y);
        }
      }

      unmodifiedRegion.Unlock();
      visitedRegion.Unlock();
      GC.KeepAlive(this);
    }

    private void TraceOuterContour(DirectionalPoint start)
    {
      ArrayList l = new ArrayList();

      outerContours.Add(l);

      TraceContour(start, l);
    }

    private void TraceInnerContour(DirectionalPoint start)
    {
      ArrayList l = new ArrayList();

      innerContours.Add(l);

      TraceContour(start, l);
    }

    /// <summary>
    /// Follows the boundary from the start pixel and lists each contour pixel in tracing order,
    /// until the trace leaves the start pixel for the same successor again. The start is listed
    /// once; a pixel without foreground 4-neighbours is a contour of one point.
    /// </summary>
    private void TraceContour(DirectionalPoint start, ArrayList l)
    {
      DirectionalPoint dp = new DirectionalPoint();
      Point previous, successor;

      dp.Pixel = start.Pixel;
      dp.Delta = start.Delta;
      successor = start.Pixel;

      while(true)
      {
        l.Add(dp.Pixel);
        visitedRegion.SetBit(dp.Pixel.X, dp.Pixel.Y);
        previous = dp.Pixel;

        // At a dead end FindSuccessor leaves the point where it is, heading for the one direction
        // not yet tried, so a second search turns the trace back; a lone pixel stays.
        FindSuccessor(dp);
        if(dp.Pixel == previous)
          FindSuccessor(dp);
        if(dp.Pixel == previous)
          break;

        // The first move names the successor; taking it from the start again ends the trace.
        if(successor == start.Pixel)
          successor = dp.Pixel;
        else if(previous == start.Pixel && dp.Pixel == successor)
        {
          // The start pixel was just listed a second time.
          l.RemoveAt(l.Count - 1);
          break;
        }

        // The next search begins one direction counter-clockwise of the move, so the trace keeps
        // to the boundary.
        dp.Delta = (dp.Delta + 3) % 4;
      }

      GC.KeepAlive(this);
    }


    /// <summary>
    /// Tries at most three of the four directions, turning clockwise in image coordinates. Each
    /// background pixel probed on the way is marked as visited. If all three tries fail, the point
    /// stays where it is.
    /// </summary>
    private void FindSuccessor(DirectionalPoint DP)
    {
      Point newPixel = new Point();
      int deltasChecked;

      for(deltasChecked = 0; deltasChecked < 3; ++deltasChecked)
      {
        newPixel = DP.Pixel + delta[DP.Delta];

        if(unmodifiedRegion.CheckBit(newPixel.X, newPixel.Y))
          break;

        visitedRegion.SetBit(newPixel.X, newPixel.Y);
        DP.Delta = (DP.Delta + 1) % 4;
      }

      GC.KeepAlive(this);

      if(deltasChecked >= 3)
        return;

      DP.Pixel = newPixel;
    }


    /// <summary>
    /// Direction table in the order right, down, left, up, with y growing downward.
    /// </summary>
    static ContourTracer()
    {
      delta = new Size[4];
      delta[0] = new Size(1, 0);
      delta[1] = new Size(0, 1);
      delta[2] = new Size(-1, 0);
      delta[3] = new Size(0, -1);
    }

    private class DirectionalPoint
    {
      public Point Pixel;
      public int Delta;
    }
  }
}
