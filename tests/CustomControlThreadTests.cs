/*
 * Drives CustomControlThread through a subclass that counts its Execute calls on the worker and
 * records each notification together with the id of the thread that handles it. Run places the
 * control on a shown form and lets the test start it. It then pumps messages until "stopped" is
 * recorded, and only after that is the form disposed. The tests cover a single run, a continuous
 * run, a stop raised before the start, and disposal ending the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;


namespace Snakes.Tests
{
  /// <summary>
  /// Runs a worker control on a shown form; this thread is its UI thread and pumps the messages
  /// that carry the notifications.
  /// </summary>
  public class CustomControlThreadTests
  {
    private class CountingThread : CustomControlThread
    {
      /// <summary>
      /// Incremented on the worker and read on the test thread, which is why Interlocked is used.
      /// </summary>
      public int Executions;
      public Thread Worker;
      public List<string> Reports = new List<string>();
      /// <summary>
      /// These thread ids let the tests check that every notification handler ran on the UI thread.
      /// </summary>
      public List<int> EventThreads = new List<int>();

      public CountingThread() : base("Counting")
      {
        ExecutionStarted += delegate { Record("started"); };
        OneExecutionComplete += delegate { Record("complete"); };
        ExecutionStopped += delegate { Record("stopped"); };
      }

      private void Record(string name)
      {
        Reports.Add(name);
        EventThreads.Add(Thread.CurrentThread.ManagedThreadId);
      }

      protected override void Execute()
      {
        // Kept so that the tests can check that Execute ran off the test thread and that this
        // thread has ended after disposal.
        Worker = Thread.CurrentThread;
        Interlocked.Increment(ref Executions);
        Thread.Sleep(5);
      }
    }


    private static void Pump(Func<bool> done)
    {
      // The deadline turns a notification that never arrives into a failed assertion instead of a
      // hung test.
      DateTime end = DateTime.Now.AddSeconds(20);
      while(!done() && DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(1);
      }
      Assert.True(done());
    }

    private static void Run(Action<CountingThread> test)
    {
      using(Form form = new Form())
      {
        CountingThread thread = new CountingThread();
        form.Controls.Add(thread);
        // Showing the form creates the window handles of the form and of its child control before
        // the test uses the control.
        form.Show();
        test(thread);
        // The worker is idle once it has reported that it stopped, so closing the form joins it.
        Pump(() => thread.Reports.Contains("stopped"));
      }
    }


    [Fact]
    public void OnceRunsExecuteOnceAndReportsOnTheUIThread()
    {
      Run(thread =>
      {
        thread.StartExecution();
        Pump(() => thread.Reports.Contains("stopped"));

        // In the default run mode Execute runs once and the three notifications arrive in order,
        // all on this thread, while Execute ran on another one. IdleEvent is checked without
        // waiting; its being set shows that the worker is idle again.
        Assert.Equal(1, thread.Executions);
        Assert.Equal(new string[] { "started", "complete", "stopped" }, thread.Reports);
        Assert.All(thread.EventThreads, id => Assert.Equal(Thread.CurrentThread.ManagedThreadId, id));
        Assert.NotEqual(Thread.CurrentThread, thread.Worker);
        Assert.True(thread.IdleEvent.WaitOne(0));
      });
    }

    [Fact]
    public void ContinouslyRunsUntilStopExecution()
    {
      Run(thread =>
      {
        thread.RunMode = CustomControlThread.RunModeType.Continously;
        thread.StartExecution();
        Pump(() => thread.Executions >= 3);
        thread.StopExecution();
        Pump(() => thread.Reports.Contains("stopped"));

        // After the stop no further Execute may run, so the count is taken and then checked again
        // 50 ms later. Each execution adds one "complete", so the reports hold executions + 2
        // entries, with "started" first and "stopped" last.
        int executions = thread.Executions;
        Thread.Sleep(50);
        Assert.Equal(executions, thread.Executions);
        Assert.Equal(executions + 2, thread.Reports.Count);
        Assert.Equal("started", thread.Reports[0]);
        Assert.Equal("stopped", thread.Reports[executions + 1]);
      });
    }

    [Fact]
    public void StopRaisedWhileIdleCancelsTheNextRunBeforeExecute()
    {
      Run(thread =>
      {
        thread.StopExecution();
        thread.StartExecution();
        Pump(() => thread.Reports.Contains("stopped"));

        // A stop raised while the worker is idle cancels the next run, leaving no Execute and no
        // "complete", only "started" and "stopped".
        Assert.Equal(0, thread.Executions);
        Assert.Equal(new string[] { "started", "stopped" }, thread.Reports);
      });
    }

    [Fact]
    public void DisposeEndsTheWorker()
    {
      CountingThread disposed = null;
      Run(thread =>
      {
        thread.StartExecution();
        disposed = thread;
      });

      // Run has disposed the form, and the control with it. Worker was set by the one Execute, and
      // that thread must have ended.
      Assert.True(disposed.IsDisposed);
      Assert.False(disposed.Worker.IsAlive);
    }

    [Fact]
    public void DisposeEndsAContinousRunThatWasNeverStopped()
    {
      bool stopNeeded = false;
      ManualResetEvent disposeReturned = new ManualResetEvent(false);
      CountingThread thread = new CountingThread();
      thread.RunMode = CustomControlThread.RunModeType.Continously;
      // StopExecution is never called before Dispose here, so only Dispose can end this continuous
      // run.
      thread.NotificationMode = CustomControlThread.NotificationModeType.Asynchronous;
      using(Form form = new Form())
      {
        form.Controls.Add(thread);
        form.Show();
        thread.StartExecution();
        Pump(() => thread.Executions >= 3);
        // Releases a worker that the kill signal did not end, so that the test fails and does not hang.
        new Thread(() => { if(!disposeReturned.WaitOne(5000)) { stopNeeded = true; thread.StopExecution(); } }).Start();
        thread.Dispose();
        disposeReturned.Set();
      }

      // stopNeeded stays false only if Dispose returned within the 5 seconds of the watchdog,
      // having ended the run by itself.
      Assert.False(stopNeeded);
      Assert.False(thread.Worker.IsAlive);
    }
  }
}
