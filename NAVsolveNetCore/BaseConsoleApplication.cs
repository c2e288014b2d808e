using EvriNix.NavSolve.Common.Interface;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace NAVsolveNetCore
{
    /// <summary>
    /// Base for console applications - deals with threading and interrupts.
    /// </summary>
    public abstract class BaseConsoleApplication
    {
        #region Private Fields

        /// <summary>
        /// Written from event handlers on other threads, hence the lock in ReturnCode.
        /// </summary>
        private int _ReturnCode;
        private Thread _MainThread;
        private readonly object _ReturnCodeLock = new object();
        private readonly PosixSignalRegistration _TerminateRegistration;
        #endregion Private Fields
        #region Protected Properties

        protected abstract int ProcessKilledReturnCode { get; }
        protected abstract int UnhandledExceptionReturnCode { get; }

        protected abstract int RunInternal(string[] args);

        /// <summary>
        /// Hook this up to your logging sub-system.
        /// </summary>
        protected ILog Logging { get; }

        /// <summary>
        /// Token used for cancelation
        /// </summary>
        protected CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();
        #endregion Protected Properties
        #region Public Properties

        public int ReturnCode
        {
            get
            {
                lock (_ReturnCodeLock)
                {
                    return _ReturnCode;
                }
            }
            set
            {
                lock (_ReturnCodeLock)
                {
                    _ReturnCode = value;
                }
            }
        }
        #endregion Public Properties
        #region Public Constructors

        public BaseConsoleApplication(ILog logger)
        {
            Logging = logger;

            // Register Handlers
            AppDomain.CurrentDomain.ProcessExit += ProcessKillRequest;
            AppDomain.CurrentDomain.UnhandledException += HandleException;
            Console.CancelKeyPress += CancelKeyPressed;
            // The runtime no longer raises ProcessExit for SIGTERM, so the kill request is hooked up
            // here; cancelling the default action lets Run return the worker's result.
            _TerminateRegistration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                ProcessKillRequest(this, EventArgs.Empty);
                context.Cancel = true;
            });
        }
        #endregion Public Constructors
        #region Protected Methods

        /// <summary>
        /// Called if we pressed ctrl + c on Windows
        /// </summary>
        protected void CancelKeyPressed(object sender, ConsoleCancelEventArgs args)
        {
            Logging.Fatal("Process Cancel requested");
            ReturnCode = ProcessKilledReturnCode;

            // Cancel our background thread and wait for it to finish
            CancelTokenSource.Cancel();
            // Blocks the handler until the worker finishes, so cancellation must be honoured by
            // RunInternal or the process hangs here.
            _MainThread.Join();
            // Let Run return the worker's result instead of the runtime ending the process.
            args.Cancel = true;
        }

        /// <summary>
        /// Called if we have an exception
        /// </summary>
        protected void HandleException(object sender, UnhandledExceptionEventArgs args)
        {
            if (args != null && args.ExceptionObject is Exception)
            { 
                Logging.Fatal("Unhandled Exception: {0}", (args.ExceptionObject as Exception).Message);
            }
            else
            {
                Logging.Fatal("Unhandled Exception: Details unknown.");
            }
            // No Join here, unlike the other handlers: the exception may have come from the worker
            // thread itself.
            ReturnCode = UnhandledExceptionReturnCode;

            // Cancel our background thread and wait for it to finish
            CancelTokenSource.Cancel();
        }
        #endregion Protected Methods

        /// <summary>
        /// Called during the ProcessKill or ShutdownEvent events
        /// </summary>
        public void ProcessKillRequest(object sender, EventArgs args)
        {
            Logging.Fatal("Process Kill command requested");
            ReturnCode = ProcessKilledReturnCode;

            // Cancel our background thread and wait for it to finish
            CancelTokenSource.Cancel();
            // _MainThread is only set by Run, so these handlers assume Run has been called first.
            _MainThread.Join();
        }
        #region Public Methods

        /// <summary>
        /// Interrupt Friendly Main Call
        /// </summary>
        public int Run(string[] args)
        {
            // Captured by the worker lambda; it is only read after Join, so the worker's result is
            // visible here.
            int returnCode = 0;

            // Run our body on a separate thread so the main thread
            // can handle interrupt and shutdown events
            _MainThread = new Thread(() =>
            {
                returnCode = RunInternal(args);
                return;
            });
            _MainThread.Start();

            // Wait for the thread to finish, or for us to interrupt it
            _MainThread.Join();

            // Returns RunInternal's value, not ReturnCode, so a code set by a handler is not what
            // this returns.
            return returnCode;
        }
        #endregion Public Methods
    }
}
