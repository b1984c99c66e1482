using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Snakes.ImageHandling;


namespace Snakes
{
  /// <summary>
  /// Traces the contours of its bitmap as the Execute of its worker thread.
  /// </summary>
  public class ContourThread : CustomControlThread
  {
    private ContourTracer tracer;

    public ContourTracer Tracer { get { return tracer; } }


    public ContourThread(BinaryBitmap bitmap) : base("Contours")
    {
      tracer = new ContourTracer();
      tracer.AssignBitmap(bitmap);
    }

    protected override void Execute()
    {
      tracer.FindContours();
    }
  }


  /// <summary>
  /// Reads the image named by the first argument, one bit for each dark pixel, opens it and traces
  /// its contours on a control placed on a form, then prints the figures and ends.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      BinaryBitmap bitmap;

      using(Bitmap image = new Bitmap(args[0]))
      {
        bitmap = new BinaryBitmap(image.Width, image.Height);
        bitmap.Lock();
        bitmap.Clear(0);
        for(int y = 0; y < image.Height; ++y)
          for(int x = 0; x < image.Width; ++x)
            if(image.GetPixel(x, y).GetBrightness() < 0.5f)
              bitmap.SetBit(x, y);
        bitmap.Unlock();
      }

      bitmap.Opening_Ones();
      bitmap.Lock();
      bitmap.CalcBoundingBox();
      bitmap.Unlock();

      Form form = new Form();
      ContourThread contourThread = new ContourThread(bitmap);
      form.Controls.Add(contourThread);

      // The worker waits in Invoke while this runs, so the form is closed, and the control
      // disposed, only after it returns.
      contourThread.ExecutionStopped += delegate
      {
        ContourTracer tracer = contourThread.Tracer;
        Console.WriteLine("Bounding box (byte columns): {0}", bitmap.ForeGroundRectangle);
        Console.WriteLine("Outer contours: {0}", tracer.OuterContours.Count);
        Console.WriteLine("Inner contours: {0}", tracer.InnerContours.Count);
        Console.WriteLine("MaxContourLength: {0}", tracer.MaxContourLength);
        form.BeginInvoke((MethodInvoker)form.Close);
      };
      form.Shown += delegate { contourThread.StartExecution(); };

      Application.Run(form);
      bitmap.Dispose();
    }
  }
}
