/*
 * Embeds a native window owned by a Java-side container into a WPF element tree, or into a
 * WinForms form through an extra ElementHost. The constructor always builds a WPFHost for the
 * remote container. In WPF mode GraphicObject is that host itself; otherwise it is a WinformsHost
 * whose child is that host. When WPF creates the hosted window, BuildWindowCore queries the remote
 * container and passes it the parent handle, and unless the remote side reports that it manages
 * itself, it turns the remote window into a child of that parent. Measuring, window messages,
 * focus checks and teardown are then forwarded to the remote container by method name.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    public class JCGraphicContainer : IJCGraphicContainer
    {
        bool m_isWPF;

        IJavaObject m_RemoteContainer;

        object m_GraphicObject;
        WPFHost m_WPFHost;

        public JCGraphicContainer(IJavaObject remoteContainer, bool isWPF)
        {
            this.m_RemoteContainer = remoteContainer;
            this.m_isWPF = isWPF;
            // The WPFHost exists in both modes, so IsRemoteManaged and the native window plumbing
            // behave the same; only the outer object handed out as GraphicObject differs.
            this.m_WPFHost = new WPFHost(m_RemoteContainer);
            if (m_isWPF) this.m_GraphicObject = m_WPFHost;
            else this.m_GraphicObject = new WinformsHost(m_WPFHost);
        }

        public IJavaObject RemoteContainer { get { return this.m_RemoteContainer; } }

        /// <summary>
        /// Not cached: each read asks the remote container again for its graphic object, and yields
        /// null if the result is not an IJavaObject.
        /// </summary>
        public IJavaObject RemoteComponent { get { return this.RemoteContainer.Invoke("getGraphicObject") as IJavaObject; } }
        
        public object GraphicObject { get { return this.m_GraphicObject; } }

        public bool IsWPF { get { return this.m_isWPF; } }

        public bool IsDetached { get { return this.checkDetachedState(); } }

        public bool IsRemoteManaged { get { return this.m_WPFHost.IsRemoteManaged; } }

        private bool checkDetachedState()
        {
            bool detached;
            if (IsWPF)
            {
                // Detached means the outer host object has no parent: no logical WPF parent for
                // the HwndHost, or no containing control for the ElementHost.
                detached = (this.GraphicObject as HwndHost).Parent == null;
            }
            else
            {
                detached = (this.GraphicObject as ElementHost).Parent == null;
            }

            return detached;
        }

        class WPFHost : HwndHost
        {
            const int GWL_STYLE = -16;
            const long WS_OVERLAPPEDWINDOW = 0x00CF0000L;
            const long WS_CHILD = 0x40000000L;

            IJavaObject m_RemoteContainer;
            IntPtr m_RemoteWindow;
            HandleRef m_hwndParent;
            /// <summary>
            /// These capability flags stay false until BuildWindowCore reads them from the remote
            /// container.
            /// </summary>
            bool m_managesWndProc = false;
            bool m_remoteManaged = false;

            bool m_remoteMeasureOverride = false;

            public WPFHost(IJavaObject remoteContainer)
            {
                this.m_RemoteContainer = remoteContainer;
            }

            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                this.m_hwndParent = hwndParent;
                // The parent handle travels as a 64-bit or 32-bit integer to match the process
                // pointer size; hasWndProcHandler is asked before initialize, while the other
                // flags and the native handle are asked after it.
                this.m_managesWndProc = (bool)this.m_RemoteContainer.Invoke("hasWndProcHandler");
                if (Environment.Is64BitProcess) this.m_RemoteContainer.Invoke("initialize", hwndParent.Handle.ToInt64());
                else this.m_RemoteContainer.Invoke("initialize", hwndParent.Handle.ToInt32());
                this.m_remoteManaged = (bool)this.m_RemoteContainer.Invoke("isRemoteManaged");
                this.m_remoteMeasureOverride = (bool)this.m_RemoteContainer.Invoke("hasMeasureOverride");
                // The boxed result is unboxed as long, so the remote side must return a 64-bit
                // value even in a 32-bit process, or the cast throws.
                IntPtr remoteHandle = new IntPtr((long)this.m_RemoteContainer.Invoke("getNativeWindowHandle"));
                this.m_RemoteWindow = remoteHandle;
                if (!m_remoteManaged)
                {
                    // For a window the remote side does not manage, the top-level frame bits
                    // (caption, thick frame, system menu, minimize and maximize boxes) are cleared
                    // and WS_CHILD is added before reparenting. This makes the window draw inside
                    // the host rather than as its own top-level window.
                    long style = JCCommonVisual.GetWindowLongPtr(remoteHandle, GWL_STYLE).ToInt64();
                    style &= ~WS_OVERLAPPEDWINDOW;
                    style |= WS_CHILD;
                    JCCommonVisual.SetWindowLongPtr(remoteHandle, GWL_STYLE, new IntPtr(style));
                    _ = JCCommonVisual.GetParent(remoteHandle);
                    _ = JCCommonVisual.SetParent(remoteHandle, hwndParent.Handle);
                }
                // HwndHost treats the returned handle as its hosted window; that handle is the
                // existing remote window, not a newly created one.
                return new HandleRef(hwndParent.Wrapper, this.m_RemoteWindow);
            }
            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                // The remote window is detached from the host first, since Win32 destroys child
                // windows together with their parent. Only a remote-managed container is then told
                // to destroy itself.
                _ = JCCommonVisual.SetParent(m_RemoteWindow, IntPtr.Zero);
                if (this.m_remoteManaged) this.m_RemoteContainer.Invoke("destroy");
            }

            protected override Size MeasureOverride(Size constraint)
            {
                Size size;
                if (m_remoteMeasureOverride)
                {
                    try
                    {
                        // The WPF constraint is truncated to int, so 120.7 by 80.2 is sent as 120
                        // by 80. The remote result must come back as boxed doubles.
                        // endMeasureOverride runs in finally, so the remote measure pass is closed
                        // even when a step throws.
                        this.m_RemoteContainer.Invoke("startMeasureOverride", (int)constraint.Width, (int)constraint.Height);
                        size = new Size((double)this.m_RemoteContainer.Invoke("getMeasureOverrideWidth"), (double)this.m_RemoteContainer.Invoke("getMeasureOverrideHeight"));
                    }
                    finally
                    {
                        this.m_RemoteContainer.Invoke("endMeasureOverride");
                    }
                }
                else return base.MeasureOverride(constraint);

                return size;
            }

            protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                handled = false;
                if (m_managesWndProc)
                {
                    // handled starts false and is replaced by the remote answer. Pointer-sized
                    // arguments are passed as 64-bit or 32-bit integers to match the process.
                    if (Environment.Is64BitProcess) handled = (bool)this.m_RemoteContainer.Invoke("wndProcHandler", hwnd.ToInt64(), msg, wParam.ToInt64(), lParam.ToInt64(), handled);
                    else handled = (bool)this.m_RemoteContainer.Invoke("wndProcHandler", hwnd.ToInt32(), msg, wParam.ToInt32(), lParam.ToInt32(), handled);
                }
                // A message the Java side did not handle goes on to the host's own handling.
                return handled ? IntPtr.Zero : base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            }

            protected override bool HasFocusWithinCore()
            {
                try
                {
                    // Any failure, including a result that is not a bool, is swallowed and
                    // reported as no focus.
                    return (bool)this.m_RemoteContainer.Invoke("hasFocus");
                }
                catch { }

                return false;
            }

            public bool IsRemoteManaged { get { return this.m_remoteManaged; } }
        }

        class WinformsHost : ElementHost
        {
            public WinformsHost(HwndHost wpfHost)
            {
                // The WinForms side only wraps the same HwndHost, so all native window work still
                // happens in WPFHost.
                this.Child = wpfHost;
            }
        }
    }
}
