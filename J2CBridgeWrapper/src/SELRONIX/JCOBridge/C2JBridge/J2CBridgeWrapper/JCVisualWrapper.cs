/*
 * Creates WPF or WinForms controls from a type name on one shared STA dispatcher thread and lets
 * other threads drive them. The first wrapper to be constructed starts that thread, which creates
 * the Application and runs its message loop. Each wrapper then creates its control there, wrapping
 * a WinForms control in a WindowsFormsHost so every control is handled as a FrameworkElement. Each
 * later operation is marshalled with Dispatcher.Invoke: the dispatcher-side code stores any
 * exception, in m_lastException or, for the static entry points, in s_dispatcherException, and the
 * calling thread rethrows it after Invoke returns, unwrapping TargetInvocationException. The
 * native window is built lazily on the first PositionAndResize.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Threading;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    public class JCVisualWrapper : IJCVisualWrapper
    {
    #region Static members and methods

        static object s_dispatcherExceptionLock = new object();
        /// <summary>
        /// This is a single static slot shared by every static Dispatcher* call. The
        /// dispatcher-side Invoke, Get or Set writes it when throwOnError is false, and the calling
        /// thread rethrows and clears it.
        /// </summary>
        static Exception s_dispatcherException = null;
        static object s_globalLock = new object();
        /// <summary>
        /// Becomes true only after the dispatcher thread has created s_Application, and nothing
        /// here resets it, so later wrappers reuse the same Application.
        /// </summary>
        static bool s_threadStarted = false;
        static Application s_Application;
        static Thread s_runningThread = null;

        /// <summary>
        /// Counts live controls: it is incremented in CreateObject on success and decremented in
        /// ReleaseWindow, both with Interlocked.
        /// </summary>
        static long s_objectCount = 0;

        /// <summary>
        /// Returns true if current thread is the dispatcher thread
        /// </summary>
        public static bool IsDispatcherThread
        {
            get
            {
                try
                {
                    Monitor.Enter(s_globalLock);
                    // s_threadStarted is tested first, so s_Application, which is null until the
                    // thread has started, is only dereferenced afterwards.
                    return s_threadStarted && s_Application.Dispatcher.CheckAccess();
                }
                finally
                {
                    Monitor.Exit(s_globalLock);
                }
            }
        }
        /// <summary>
        /// Returns the state of internal dispatcher thread
        /// </summary>
        public static bool ThreadStarted
        {
            get
            {
                try
                {
                    // Monitor is reentrant, so the constructor can read this property while it
                    // already holds s_globalLock.
                    Monitor.Enter(s_globalLock);
                    return s_threadStarted;
                }
                finally
                {
                    Monitor.Exit(s_globalLock);
                }
            }
        }
        /// <summary>
        /// Returns the application object created in the dispatcher thread
        /// </summary>
        public static Application Application
        {
            get
            {
                try
                {
                    Monitor.Enter(s_globalLock);
                    return s_Application;
                }
                finally
                {
                    Monitor.Exit(s_globalLock);
                }
            }
        }
    #endregion
    #region internal members
        /// <summary>
        /// Only Lock and Unlock use this lock, and neither takes it on the dispatcher thread.
        /// </summary>
        object m_innerLock = new object();

        /// <summary>
        /// m_startException is set by the dispatcher thread if creating the Application fails.
        /// m_lastException is set by any dispatcher-side step and cleared by the caller once it has
        /// been rethrown.
        /// </summary>
        Exception m_startException;
        Exception m_lastException;

        Type m_controlType;

        object m_refObject;
        FrameworkElement m_FrameworkElement;

        bool m_isWPF;

        FrameworkElement m_WpfControl;
        System.Windows.Forms.Control m_FormsControl;
        /// <summary>
        /// Signalled by ThreadEntryPoint once the Application has been created or its creation has
        /// failed, which ends the constructor's wait.
        /// </summary>
        ManualResetEvent m_startEvent = new ManualResetEvent(false);
        HwndSource m_HwndSource;
        IntPtr m_hwnd;
        /// <summary>
        /// CreateWindow reads this as the parent of the native window on the first
        /// PositionAndResize, so it must be set before then. Later changes only shift the origin
        /// used for positioning, not the parent.
        /// </summary>
        IntPtr m_Containerhwnd = IntPtr.Zero;

    #endregion
    #region Constructors
        public JCVisualWrapper(string objType)
        {
            // Throws at once when the type name cannot be resolved, before any thread is started.
            this.m_controlType = Type.GetType(objType, true);
            // Only the first wrapper starts the dispatcher thread; later wrappers reuse
            // s_Application. The global lock makes a concurrent wrapper wait for that start.
            lock (s_globalLock)
            if (!ThreadStarted)
            {
                this.m_startEvent.Reset();
                // The thread is started with this wrapper, so a start failure comes back through
                // this instance's m_startException. WPF requires STA, which is set only on
                // Windows.
                s_runningThread = new Thread(new ParameterizedThreadStart(this.ThreadEntryPoint));
                if (OperatingSystem.IsWindows()) s_runningThread.SetApartmentState(ApartmentState.STA);
                s_runningThread.Start(this);

                // now we wait for the service to launch or to fail to launch.
                if (!m_startEvent.WaitOne(Timeout.InfiniteTimeSpan))
                {
                    throw new InvalidOperationException("Start was too long");
                }

                // now we check if everything is alright.
                if (this.m_startException != null)
                {
                    // s_threadStarted stays false after a failed start, so the next wrapper
                    // constructed tries to start a new thread.
                    throw this.m_startException;
                }
                s_threadStarted = true;
            }
            try
            {
                Monitor.Enter(s_globalLock);
                // CreateObject runs synchronously on the dispatcher while s_globalLock is held, so
                // the creations and Releases of different wrappers do not interleave.
                s_Application.Dispatcher.Invoke(new Action<JCVisualWrapper>(this.CreateObject), this);
                if (m_lastException != null)
                {
                    try
                    {
                        // Reflection and Activator wrap a target's exception in
                        // TargetInvocationException, so the inner exception is thrown instead and
                        // the caller sees the original type. finally clears m_lastException so the
                        // next call starts clean.
                        if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                        throw this.m_lastException;
                    }
                    finally
                    {
                        this.m_lastException = null;
                    }
                }
            }
            finally
            {
                Monitor.Exit(s_globalLock);
            }
        }
    #endregion

        public object ReferenceObject { get { return this.m_refObject; } }

        public bool IsWPF { get { return this.m_isWPF; } }

        public IntPtr MyHWND { get { return m_hwnd; } }
        public IntPtr ContainerHWND { get { return m_Containerhwnd; } set { m_Containerhwnd = value; } }
        /// <summary>
        /// Locks the object against concurrent operations, if run from Dispatcher thread returns directly
        /// </summary>
        public void Lock()
        {
            // Lock and Unlock must be paired on the same thread, since Monitor.Exit requires the
            // owning thread, and IsDispatcherThread must give the same answer at both calls.
            if (!IsDispatcherThread) Monitor.Enter(m_innerLock);
        }

        /// <summary>
        /// Locks the dispatcher exception MUST be locked before a dispatcher invocation.
        /// </summary>
        public static void DispatcherExceptionLock()
        {
            Monitor.Enter(s_dispatcherExceptionLock);
        }
        /// <summary>
        /// Unlocks the object against concurrent operations, if run from Dispatcher thread returns directly
        /// </summary>
        public void Unlock()
        {
            if (!IsDispatcherThread) Monitor.Exit(m_innerLock);
        }

        /// <summary>
        /// Unlocks the dispatcher exception.
        /// </summary>
        public static void DispatcherExceptionUnlock()
        {
            Monitor.Exit(s_dispatcherExceptionLock);
        }
        #region support methods for unmanaged section
        public void ReleaseWindow(IJCVisualWrapper iwrapper)
        {
            JCVisualWrapper wrapper = iwrapper as JCVisualWrapper;
            try
            {
                // Clearing m_FrameworkElement makes later Invoke, Get, Set and PositionAndResize
                // calls throw the not-yet-allocated error.
                wrapper.m_FrameworkElement = null;
                // A wrapper whose window was never created has no HwndSource.
                if (wrapper.m_HwndSource != null) wrapper.m_HwndSource.RootVisual = null;
                Interlocked.Decrement(ref s_objectCount);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }
        public void Release()
        {
            try
            {
                Monitor.Enter(s_globalLock);
                // Follows the constructor's pattern: ReleaseWindow runs on the dispatcher under
                // s_globalLock, and whatever it stored is rethrown here.
                s_Application.Dispatcher.Invoke(new Action<JCVisualWrapper>(this.ReleaseWindow), this);
                if (m_lastException != null)
                {
                    try
                    {
                        if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                        throw this.m_lastException;
                    }
                    finally
                    {
                        this.m_lastException = null;
                    }
                }
            }
            finally
            {
                Monitor.Exit(s_globalLock);
            }
        }
        #endregion
        #region support methods
        /// <summary>
        /// Returns zero with handled left false, so every message goes on to the HwndSource's
        /// normal processing.
        /// </summary>
        IntPtr ApplicationMessageFilter(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        void ThreadEntryPoint()
        {
            try
            {
                // The Application is created on this thread so its Dispatcher belongs to it. The
                // event is set before Run because Run blocks for the life of the message loop.
                s_Application = new Application();
                this.m_startEvent.Set();
                s_Application.Run();
            }
            catch (Exception e)
            {
                // A failure here is handed to the waiting constructor, which rethrows it.
                this.m_startException = e;
                this.m_startEvent.Set();
            }
        }

        /// <summary>
        /// Adapter for ParameterizedThreadStart; o is the wrapper passed to Thread.Start.
        /// </summary>
        void ThreadEntryPoint(object o)
        {
            (o as JCVisualWrapper).ThreadEntryPoint();
        }

        void CreateObject(JCVisualWrapper wrapper)
        {
            try
            {
                // Needs a public parameterless constructor. Creating it on the dispatcher thread
                // ties the control to that thread.
                wrapper.m_refObject = Activator.CreateInstance(wrapper.m_controlType);

                wrapper.m_WpfControl = wrapper.m_refObject as FrameworkElement;
                wrapper.m_FormsControl = wrapper.m_refObject as System.Windows.Forms.Control;

                // A FrameworkElement is used directly. A WinForms Control, which is not a
                // FrameworkElement, is wrapped in a WindowsFormsHost: m_WpfControl then holds the
                // host and m_FormsControl the control itself, which is what Invoke, Get and Set
                // target. Any other type is rejected.
                if (wrapper.m_WpfControl != null) wrapper.m_isWPF = true;
                else if (wrapper.m_FormsControl != null)
                {
                    wrapper.m_isWPF = false;
                    WindowsFormsHost wfh = new WindowsFormsHost();
                    wfh.Child = wrapper.m_FormsControl;
                    wrapper.m_WpfControl = wfh;
                }
                else throw new InvalidOperationException(
                    string.Format("{0} is not neigther a WPF nor a WinForms object", wrapper.m_controlType));
                
                // Set last and only on success, so a non-null m_FrameworkElement is what marks the
                // control as allocated.
                wrapper.m_FrameworkElement = wrapper.m_WpfControl;

                Interlocked.Increment(ref s_objectCount);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }

        void CreateWindow(JCVisualWrapper wrapper)
        {
            try
            {
                HwndSourceParameters hwndParam = new HwndSourceParameters();
                hwndParam.ExtendedWindowStyle = 0x80;

                hwndParam.ParentWindow = wrapper.m_Containerhwnd;
                hwndParam.HwndSourceHook = new HwndSourceHook(ApplicationMessageFilter);
                // Constructing the HwndSource creates the native window. The element becomes its
                // root visual, and the handle is kept for SetWindowPos.
                wrapper.m_HwndSource = new HwndSource(hwndParam);

                wrapper.m_HwndSource.RootVisual = wrapper.m_FrameworkElement;

                wrapper.m_hwnd = wrapper.m_HwndSource.Handle;
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }

        void Resize(JCVisualWrapper wrapper, int width, int height)
        {
            try
            {
                // Measure and Arrange with the same size lay the element out at the origin with
                // exactly that size; for example, 300 by 200 gives Rect(0, 0, 300, 200).
                wrapper.m_FrameworkElement.Measure(new Size(width, height));
                wrapper.m_FrameworkElement.Arrange(new Rect(new Size(width, height)));
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }

        /// <summary>
        /// The window is built on the first call, when ContainerHWND is already set. It is owned by
        /// the container, not a WS_CHILD, so it is placed in screen coordinates: x and y are
        /// relative to the Java top-level window including its borders, which is the origin of
        /// GetWindowRect.
        /// </summary>
        void PositionAndResize(JCVisualWrapper wrapper, bool isShowing, int x, int y, int width, int height)
        {
            try
            {
                // If CreateWindow fails, its exception is left in m_lastException for the caller
                // to throw. When the HwndSource itself was not built, it stays null and the next
                // call tries again.
                if (wrapper.m_HwndSource == null)
                {
                    CreateWindow(wrapper);
                    if (wrapper.m_lastException != null) return;
                }
                JCCommonVisual.RECT container;
                // The offsets are added to the container's screen rectangle; for example, a
                // container at (100, 50) with x = 10 and y = 20 puts the window at (110, 70).
                JCCommonVisual.GetWindowRect(wrapper.m_Containerhwnd, out container);
                // Z-order and activation are left unchanged; isShowing only chooses between
                // showing and hiding the window.
                JCCommonVisual.SetWindowPos(wrapper.m_hwnd, IntPtr.Zero, container.Left + x, container.Top + y, width, height,
                    JCCommonVisual.SWP_NOZORDER | JCCommonVisual.SWP_NOACTIVATE | (isShowing ? JCCommonVisual.SWP_SHOWWINDOW : JCCommonVisual.SWP_HIDEWINDOW));
                Resize(wrapper, width, height);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }

        public void PositionAndResize(bool isShowing, int x, int y, int width, int height)
        {
            // Unlike the constructor and Release, this does not take s_globalLock, and the
            // preconditions are checked on the calling thread before marshalling.
            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (m_FrameworkElement == null)
                throw new InvalidOperationException(string.Format("{0} not yet allocated", this.m_controlType));
            s_Application.Dispatcher.Invoke(new Action<JCVisualWrapper, bool, int, int, int, int>(this.PositionAndResize), this, isShowing, x, y, width, height);
            if (m_lastException != null)
            {
                try
                {
                    if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw this.m_lastException;
                }
                finally
                {
                    this.m_lastException = null;
                }
            }
        }
        #region Invoke

        /// <summary>
        /// Instance members are looked up when targetObject is set, and static ones when it is
        /// null; for example, DispatcherInvoke(typeof(X), null, "M") calls a public static X.M.
        /// With throwOnError set, the exception propagates to the instance-level caller; otherwise
        /// it is parked in s_dispatcherException and null is returned.
        /// </summary>
        static object Invoke(bool throwOnError, Type targetType, object targetObject, string methodName, params object[] param)
        {
            try
            {
                BindingFlags flags = BindingFlags.Public | BindingFlags.InvokeMethod;
                if (targetObject != null)
                {
                    flags |= BindingFlags.Instance;
                }
                else flags |= BindingFlags.Static;

                return targetType.InvokeMember(methodName, flags, null, targetObject, param);
            }
            catch (Exception e)
            {
                if (throwOnError) throw;
                s_dispatcherException = e;
            }
            return null;
        }
        /// <summary>
        /// Calls through m_controlType on the created control itself: the WPF element, or for
        /// WinForms the inner control rather than its WindowsFormsHost.
        /// </summary>
        object Invoke(IJCVisualWrapper iwrapper, string methodName, params object[] param)
        {
            JCVisualWrapper wrapper = iwrapper as JCVisualWrapper;
            try
            {
                if (wrapper.IsWPF)
                {
                    return JCVisualWrapper.Invoke(true, wrapper.m_controlType, wrapper.m_WpfControl, methodName, param);
                }
                else return JCVisualWrapper.Invoke(true, wrapper.m_controlType, wrapper.m_FormsControl, methodName, param);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
            return null;
        }

        public object Invoke(string methodName, params object[] param)
        {
            object retVal = null;
           
            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (m_FrameworkElement == null)
                throw new InvalidOperationException(string.Format("{0} not yet allocated", this.m_controlType));
            // The method's result comes back through Dispatcher.Invoke, and void methods and null
            // results both come back as null.
            retVal = s_Application.Dispatcher.Invoke(new Func<JCVisualWrapper, string, object[], object>(Invoke), this, methodName, param);
            if (m_lastException != null)
            {
                try
                {
                    if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw this.m_lastException;
                }
                finally
                {
                    this.m_lastException = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// With only targetObject, its runtime type is used and an instance member is called. With
        /// only targetType, a static member is called. When both are given, targetObject is used as
        /// the instance for targetType.
        /// </summary>
        public static object DispatcherInvoke(Type targetType, object targetObject, string methodName, params object[] param)
        {
            object retVal = null;

            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (targetType == null && targetObject == null)
                throw new InvalidOperationException("Target is null");
            if (targetType == null && targetObject != null)
            {
                targetType = targetObject.GetType();
            }
            // throwOnError is false here, so a failure is not raised on the dispatcher but left in
            // the shared s_dispatcherException for this thread to read.
            retVal = s_Application.Dispatcher.Invoke(new Func<bool, Type, object, string, object[], object>(JCVisualWrapper.Invoke), false, targetType, targetObject, methodName, param);
            if (s_dispatcherException != null)
            {
                try
                {
                    if (s_dispatcherException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw s_dispatcherException;
                }
                finally
                {
                    s_dispatcherException = null;
                }
            }
            
            return retVal;
        }
        #endregion

        #region Get

        static object Get(bool throwOnError, Type targetType, object targetObject, string fieldName)
        {
            try
            {
                // BindingFlags.GetProperty means only properties are matched, even though the
                // parameter is named fieldName.
                return targetType.InvokeMember(fieldName, BindingFlags.GetProperty, null, targetObject, null);
            }
            catch (Exception e)
            {
                if (throwOnError) throw;
                s_dispatcherException = e;
            }
            return null;
        }
        object Get(IJCVisualWrapper iwrapper, string fieldName)
        {
            // Uses the same choice of target object as the instance Invoke.
            JCVisualWrapper wrapper = iwrapper as JCVisualWrapper;
            try
            {
                if (wrapper.IsWPF)
                {
                    return JCVisualWrapper.Get(true, wrapper.m_controlType, wrapper.m_WpfControl, fieldName);
                }
                else return JCVisualWrapper.Get(true, wrapper.m_controlType, wrapper.m_FormsControl, fieldName);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
            return null;
        }
        public object Get(string fieldName)
        {
            object retVal = null;

            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (m_FrameworkElement == null)
                throw new InvalidOperationException(string.Format("{0} not yet allocated", this.m_controlType));
            // Follows the same marshal-and-rethrow sequence as Invoke.
            retVal = s_Application.Dispatcher.Invoke(new Func<JCVisualWrapper, string, object>(this.Get), this, fieldName);
            if (m_lastException != null)
            {
                try
                {
                    if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw this.m_lastException;
                }
                finally
                {
                    this.m_lastException = null;
                }
            }
            return retVal;
        }

        public static object DispatcherGet(Type targetType, object targetObject, string fieldName)
        {
            object retVal = null;

            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (targetType == null && targetObject == null)
                throw new InvalidOperationException("Target is null");
            if (targetType == null && targetObject != null)
            {
                targetType = targetObject.GetType();
            }
            // As in DispatcherInvoke, failures come back through s_dispatcherException rather than
            // propagating on the dispatcher.
            retVal = s_Application.Dispatcher.Invoke(new Func<bool, Type, object, string, object>(JCVisualWrapper.Get), false, targetType, targetObject, fieldName);
            if (s_dispatcherException != null)
            {
                try
                {
                    if (s_dispatcherException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw s_dispatcherException;
                }
                finally
                {
                    s_dispatcherException = null;
                }
            }

            return retVal;
        }
        #endregion
        #region Set

        static void Set(bool throwOnError, Type targetType, object targetObject, string fieldName, object value)
        {
            try
            {
                // The value is passed as the single argument of the property setter; as with Get,
                // only properties are matched.
                targetType.InvokeMember(fieldName, BindingFlags.SetProperty, null, targetObject, new object[] { value });
            }
            catch (Exception e)
            {
                if (throwOnError) throw;
                s_dispatcherException = e;
            }
        }
        void Set(IJCVisualWrapper iwrapper, string fieldName, object value)
        {
            JCVisualWrapper wrapper = iwrapper as JCVisualWrapper;
            try
            {
                if (wrapper.IsWPF)
                {
                    JCVisualWrapper.Set(true, wrapper.m_controlType, wrapper.m_WpfControl, fieldName, value);
                }
                else JCVisualWrapper.Set(true, wrapper.m_controlType, wrapper.m_FormsControl, fieldName, value);
            }
            catch (Exception e)
            {
                wrapper.m_lastException = e;
            }
        }
        public void Set(string fieldName, object value)
        {
            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (m_FrameworkElement == null)
                throw new InvalidOperationException(string.Format("{0} not yet allocated", this.m_controlType));
            // Blocks until the setter has run on the dispatcher, then rethrows any stored failure.
            s_Application.Dispatcher.Invoke(new Action<JCVisualWrapper, string, object>(this.Set), this, fieldName, value);
            if (m_lastException != null)
            {
                try
                {
                    if (this.m_lastException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw this.m_lastException;
                }
                finally
                {
                    this.m_lastException = null;
                }
            }
        }

        public static void DispatcherSet(Type targetType, object targetObject, string fieldName, object value)
        {
            if (!ThreadStarted) throw new InvalidOperationException("Windowing system not started");
            if (targetType == null && targetObject == null)
                throw new InvalidOperationException("Target is null");
            if (targetType == null && targetObject != null)
            {
                targetType = targetObject.GetType();
            }
            // Uses the same targetType inference and error handling as DispatcherInvoke, but has
            // no result to return.
            s_Application.Dispatcher.Invoke(new Action<bool, Type, object, string, object>(JCVisualWrapper.Set), false, targetType, targetObject, fieldName, value);
            if (s_dispatcherException != null)
            {
                try
                {
                    if (s_dispatcherException is TargetInvocationException tie && tie.InnerException != null) throw tie.InnerException;

                    throw s_dispatcherException;
                }
                finally
                {
                    s_dispatcherException = null;
                }
            }
        }
        #endregion
        #endregion
    }
}
