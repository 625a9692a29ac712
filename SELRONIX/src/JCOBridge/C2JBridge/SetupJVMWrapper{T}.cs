using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using static SELRONIX.JCOBridge.C2JBridge.JVMInterop.JVMWrapper;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Allows to manage different <see cref="SetupJVMWrapper"/>
    /// </summary>
    /// <typeparam name="T">A Managed <see cref="SetupJVMWrapper"/> that will be constructed</typeparam>
    public class SetupJVMWrapper<T> : SetupJVMWrapper where T : SetupJVMWrapper
    {
        /// <summary>
        /// Serializes createAndUnwrap for this T, so the shared static wrappedInstance is read by a
        /// caller only after its own worker thread has assigned it.
        /// </summary>
        private static object wrappedInstanceLock = new object();
        private static T wrappedInstance = default;
        private static ExceptionDispatchInfo wrappedException = null;

        /// <summary>
        /// Unwrap the class <typeparamref name="T"/> on the target thread specified
        /// </summary>
        /// <param name="handler">The <see cref="ParameterizedThreadStart"/> delegate that will be called</param>
        /// <param name="arg">An object containing the argument to be passed to this method</param>
        /// <param name="apartment">Internal <see cref="ApartmentState"/> <see cref="Thread"/></param>
        /// <returns>The instance of <typeparamref name="T"/></returns>
        public T UnwrapOn(ParameterizedThreadStart handler, object arg = default, ApartmentState apartment = ApartmentState.STA) { return UnwrapOn<T>(handler, arg, apartment); }
        /// <summary>
        /// Unwrap the class <typeparamref name="T"/> on the target thread specified and demonize it
        /// </summary>
        /// <param name="handler">The <see cref="ParameterizedThreadStart"/> delegate that will be called</param>
        /// <param name="arg">An object containing the argument to be passed to this method</param>
        /// <param name="apartment">Internal <see cref="ApartmentState"/> <see cref="Thread"/></param>
        /// <returns>The instance of <typeparamref name="T"/></returns>
        public T UnwrapAndDemonizeOn(ParameterizedThreadStart handler, object arg = default, ApartmentState apartment = ApartmentState.STA) { return UnwrapAndDemonizeOn<T>(handler, arg, apartment); }

        /// <summary>
        /// Creates a T on a new thread, attaches that thread to the JVM and runs handler there. The
        /// caller gets the instance as soon as the attach completes, while handler keeps running on
        /// the worker thread.
        /// </summary>
        static T createAndUnwrap(bool demonized, ParameterizedThreadStart handler, object arg, ApartmentState apartment)
        {
            lock (wrappedInstanceLock)
            {
                // Unwrap calls handler again by method name on the new T instance, not through the
                // delegate. That is why it must be a non-generic, non-abstract instance method.
                if (handler.Method.IsGenericMethod || handler.Method.IsAbstract || handler.Method.IsStatic)
                    throw new InvalidOperationException("Method cannot be used.");

                using var waitUnwrap = new ManualResetEvent(false);
                Thread thdUnwrap = new Thread(Unwrap);
                // Apartment state is only applied on Windows; on other platforms STA cannot be set
                // on a thread.
                if (OperatingSystem.IsWindows())
                {
                    thdUnwrap.SetApartmentState(apartment);
                }
                // The array order here must match the indexes read in Unwrap.
                wrappedException = null;
                thdUnwrap.Start(new object[] { typeof(T), waitUnwrap, demonized, handler, arg });
                // Blocks until the worker has created the instance and attached to the JVM, or
                // failed to, and then throws what it failed with.
                waitUnwrap.WaitOne();
                wrappedException?.Throw();
                return wrappedInstance;
            }
        }

        static void Unwrap(object o)
        {
            object[] args = o as object[];
            Type type = args[0] as Type;
            var wait = args[1] as ManualResetEvent;
            var demonized = (bool)args[2];
            var handler = args[3] as ParameterizedThreadStart;
            var initArg = args[4];

            // The worker keeps its own instance: a later createAndUnwrap may replace
            // wrappedInstance while handler still runs here.
            T instance;
            try
            {
                instance = Activator.CreateInstance(type) as T;
                instance.AttachThread(demonized);
                wrappedInstance = instance;
            }
            catch (Exception e)
            {
                wrappedException = ExceptionDispatchInfo.Capture(e);
                return;
            }
            finally
            {
                // Signals before running handler, so createAndUnwrap returns while handler is
                // still executing.
                wait.Set();
            }

            try
            {
                // The lookup adds Public, or NonPublic for any other visibility.
                // InvokeMember then picks the overload by name and the single initArg argument.
                var flags = BindingFlags.InvokeMethod | BindingFlags.Instance;
                if (handler.Method.IsPublic)
                {
                    flags |= BindingFlags.Public;
                }
                else
                {
                    flags |= BindingFlags.NonPublic;
                }

                type.InvokeMember(handler.Method.Name, flags, null, instance, new object[] { initArg });

            }
            catch { }
            finally
            {
                // The worker thread always detaches from the JVM when handler ends, even if it
                // threw.
                try
                {
                    if (instance.JVM is IJVMWrapperLow jvm) jvm.DetachThread();
                }
                catch { }
            }
        }
    }
}
