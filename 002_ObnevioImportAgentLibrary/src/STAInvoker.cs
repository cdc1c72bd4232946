using System;
using System.EnterpriseServices;

namespace Obnevio.ImportAgent.Library
{
  /// <summary>
  /// A class to invoke a method on an STA thread and return the result.
  /// </summary>
  public static class STAInvoker
  {
    /// <summary>
    /// One shared configuration that sends every call to the COM+ single-threaded apartment thread
    /// pool.
    /// </summary>
    private static ServiceConfig _serviceConfig;

    static STAInvoker()
    {
      _serviceConfig = new ServiceConfig();
      _serviceConfig.ThreadPool = ThreadPoolOption.STA;
    }

    /// <summary>
    /// Synchronously executes the method on an STA thread.
    /// </summary>
    /// <returns>The value returned by <paramref name="method"/>.</returns>
    public static object RunOnSTAThread(STAThreadStart method, object[] parameters)
    {
      // SynchronousCall blocks the caller until OnCall has finished on an STA thread, so Result
      // and Exception are set before they are read below.
      Activity activity = new Activity(_serviceConfig);
      STACallObject stc = new STACallObject(method, parameters);
      activity.SynchronousCall(stc);
      // An exception from the method is caught on the STA thread and raised again here on the
      // caller's thread.
      if (stc.Exception != null)
        throw stc.Exception;
      return stc.Result;
    }

    /// <summary>
    /// A class that can invoke a method in another thread.
    /// </summary>
    private class STACallObject : IServiceCall
    {
      #region Variables

      private STAThreadStart _method;
      private object[] _parameters;
      private object _result;
      private Exception _exception;

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="STACallObject"/> class.
      /// </summary>
      public STACallObject(STAThreadStart method, object[] parameters)
      {
        _method = method;
        _parameters = parameters;
      }

      #endregion

      /// <summary>
      /// The value returned from invoking the method.
      /// </summary>
      public object Result
      {
        get { return _result; }
      }

      public Exception Exception
      {
        get { return _exception; }
      }

      /// <summary>
      /// This method runs in the thread to which OnCall is passed. Do not call it directly.
      /// </summary>
      public void OnCall()
      {
        // Every exception is stored rather than let out, so the caller thread is the one that sees
        // it.
        try
        {
          _result = _method.Invoke(_parameters);
        }
        catch (Exception e)
        {
          _exception = e;
        }
      }
    }
  }
}
