/*
 * Runs the abstract Execute on a worker thread owned by a Control and reports on the control's UI
 * thread through Invoke or BeginInvoke. The constructor starts the worker, which waits for start
 * or kill. Each StartExecution runs one round: ExecutionStarted, then Execute passes each followed
 * by OneExecutionComplete, then IdleEvent is set and ExecutionStopped raised. Once mode runs one
 * pass; Continously runs until StopExecution or kill. Dispose sets kill, joins the worker and
 * disposes the four events. The window handle must exist before a round starts, since Invoke and
 * BeginInvoke need it.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;


namespace System.Threading
{
  public abstract class CustomControlThread : Control
  {
    private string name;
    private Thread thread;
    /// <summary>
    /// Auto-reset: each set releases one round, and starts issued during a round collapse into one
    /// pending start.
    /// </summary>
    private AutoResetEvent threadStartEvent;
    /// <summary>
    /// Auto-reset and consumed by the zero-timeout checks. A stop issued while idle is consumed at
    /// the next round's first check, so that round runs no Execute pass.
    /// </summary>
    private AutoResetEvent threadStopEvent;
    private ManualResetEvent threadKillEvent;
    /// <summary>
    /// Starts set; it is reset only by StartExecution and set again after the passes end.
    /// </summary>
    private ManualResetEvent threadIdleEvent;
    private RunModeType runMode;
    private NotificationModeType notificationMode;
    /// <summary>
    /// Cached delegates handed to Invoke and BeginInvoke.
    /// </summary>
    private EventHandler onExecutionStarted;
    private EventHandler onExecutionStopped;
    private EventHandler onOneExecutionComplete;
    private EventHandler executionStartedHandlers;
    private EventHandler executionStoppedHandlers;
    private EventHandler oneExecutionCompleteHandlers;

    protected abstract void Execute();


    public event EventHandler ExecutionStarted
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        // Synchronized locks this instance, so concurrent subscribers cannot lose each other's
        // Combine.
        executionStartedHandlers = (EventHandler)Delegate.Combine(executionStartedHandlers, value);
        GC.KeepAlive(this);
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        executionStartedHandlers = (EventHandler)Delegate.Remove(executionStartedHandlers, value);
        GC.KeepAlive(this);
      }
    }

    [SpecialName]
    protected void raise_ExecutionStarted(object sender, EventArgs e)
    {
      EventHandler handlers;
      // Copying the field first stops a concurrent remove from nulling it between the check and
      // the call.
      if((handlers = executionStartedHandlers) != null)
        handlers(sender, e);
    }


    public event EventHandler ExecutionStopped
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        executionStoppedHandlers = (EventHandler)Delegate.Combine(executionStoppedHandlers, value);
        GC.KeepAlive(this);
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        executionStoppedHandlers = (EventHandler)Delegate.Remove(executionStoppedHandlers, value);
        GC.KeepAlive(this);
      }
    }

    [SpecialName]
    protected void raise_ExecutionStopped(object sender, EventArgs e)
    {
      EventHandler handlers;
      if((handlers = executionStoppedHandlers) != null)
        handlers(sender, e);
    }


    public event EventHandler OneExecutionComplete
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        oneExecutionCompleteHandlers = (EventHandler)Delegate.Combine(oneExecutionCompleteHandlers, value);
        GC.KeepAlive(this);
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        oneExecutionCompleteHandlers = (EventHandler)Delegate.Remove(oneExecutionCompleteHandlers, value);
        GC.KeepAlive(this);
      }
    }

    [SpecialName]
    protected void raise_OneExecutionComplete(object sender, EventArgs e)
    {
      EventHandler handlers;
      if((handlers = oneExecutionCompleteHandlers) != null)
        handlers(sender, e);
    }


    public RunModeType RunMode
    {
      get { return runMode; }
      set { runMode = value; }
    }
    public NotificationModeType NotificationMode
    {
      get { return notificationMode; }
      set { notificationMode = value; }
    }
    public string Name { get { return name; } }
    public ManualResetEvent IdleEvent { get { return threadIdleEvent; } }


    public CustomControlThread(string threadName)
    {
      runMode = RunModeType.Once;
      notificationMode = NotificationModeType.Synchronous;

      bool constructed = false;

      try
      {
        name = threadName;
        onExecutionStarted = OnExecutionStarted;
        onExecutionStopped = OnExecutionStopped;
        onOneExecutionComplete = OnOneExecutionComplete;
        threadIdleEvent = new ManualResetEvent(true);
        threadKillEvent = new ManualResetEvent(false);
        threadStartEvent = new AutoResetEvent(false);
        threadStopEvent = new AutoResetEvent(false);
        // The thread field is assigned before Start, because ThreadProc reads it at once.
        thread = new Thread(ThreadProc);
        thread.Start();
        GC.KeepAlive(this);


        constructed = true;
      }
      finally
      {
        // Calling base.Dispose bypasses this class's override, so ShutdownThread never runs on a
        // half-built object.
        if(!constructed)
          base.Dispose(true);
      }
    }


    /// <summary>
    /// The kill signal is only checked between Execute calls, so Join blocks until the current
    /// Execute pass and its notifications end. With Synchronous notification, calling this from the
    /// UI thread while the worker is inside Invoke would wait forever.
    /// </summary>
    private void ShutdownThread()
    {
      threadKillEvent.Set();

      thread.Join();

      if(threadIdleEvent != null)
        threadIdleEvent.Dispose();
      if(threadKillEvent != null)
        threadKillEvent.Dispose();

      if(threadStartEvent != null)
        threadStartEvent.Dispose();

      if(threadStopEvent != null)
        threadStopEvent.Dispose();

      GC.KeepAlive(this);
    }


    private void OnExecutionStarted(object sender, EventArgs e)
    {
      raise_ExecutionStarted(sender, e);
    }

    private void OnExecutionStopped(object sender, EventArgs e)
    {
      raise_ExecutionStopped(sender, e);
    }

    private void OnOneExecutionComplete(object sender, EventArgs e)
    {
      raise_OneExecutionComplete(sender, e);
    }


    public void StartExecution()
    {
      // Idle is reset before the start signal, so a waiter never sees idle between this call and
      // the worker taking the start.
      threadIdleEvent.Reset();
      threadStartEvent.Set();
      GC.KeepAlive(this);
    }

    public void StopExecution()
    {
      threadStopEvent.Set();
      GC.KeepAlive(this);
    }


    private void ThreadProc()
    {
      Trace.WriteLine(string.Format("Thread gestartet:  ID = {0},  Name = '{1}'", thread.ManagedThreadId, Name));

      WaitHandle[] waitHandles = new WaitHandle[2];

      waitHandles[0] = threadStartEvent;
      waitHandles[1] = threadKillEvent;

      // WaitAny returns the lowest signalled index, so a pending start wins over kill for one more
      // round.
      if(WaitHandle.WaitAny(waitHandles) == 0)
      {
        bool started;

        do
        {
          if(NotificationMode == NotificationModeType.Synchronous)
          {
            // Synchronous mode blocks the worker until the handler returns on the UI thread.
            Invoke(onExecutionStarted, this, EventArgs.Empty);
          }
          else
          {
            BeginInvoke(onExecutionStarted, this, EventArgs.Empty);
          }

          if(!threadStopEvent.WaitOne(0, false))
          {
            do
            {
              Execute();

              if(NotificationMode == NotificationModeType.Synchronous)
              {
                Invoke(onOneExecutionComplete, this, EventArgs.Empty);
              }
              else
              {
                BeginInvoke(onOneExecutionComplete, this, EventArgs.Empty);
              }

              // Once mode sets stop itself, and the loop condition consumes it after a single
              // pass.
              if(RunMode == RunModeType.Once)
                threadStopEvent.Set();
            }
            while(!threadStopEvent.WaitOne(0, false) && !threadKillEvent.WaitOne(0, false));
          }

          threadIdleEvent.Set();

          if(NotificationMode == NotificationModeType.Synchronous)
          {
            Invoke(onExecutionStopped, this, EventArgs.Empty);
          }
          else
          {
            BeginInvoke(onExecutionStopped, this, EventArgs.Empty);
          }
          started = WaitHandle.WaitAny(waitHandles) == 0;
        }
        while(started);
      }

      Trace.WriteLine(string.Format("Thread beendet:  ID = {0},  Name = '{1}'", thread.ManagedThreadId, Name));

      GC.KeepAlive(this);
    }


    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      // If ShutdownThread throws, the finally still releases the control; the finalizer path
      // leaves the thread and events alone.
      if(disposing)
        try
        {
          ShutdownThread();
        }
        finally
        {
          base.Dispose(true);
        }
      else base.Dispose(false);
    }


    public enum RunModeType
    {
      Once,
      Continously,
    }

    public enum NotificationModeType
    {
      Synchronous,
      Asynchronous,
    }
  }
}
