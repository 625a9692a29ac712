using System;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Utility class to run <see cref="JVMBridgeBase"/> classes.
    /// </summary>
    /// <typeparam name="TClass">The <see langword="class"/> handled as <see cref="JVMBridgeBase"/></typeparam>
    public class JVMBridgeRunner<TClass> where TClass : IJVMBridgeBase
    {
        /// <summary>
        /// Executes the main method of <typeparamref name="TClass"/> class
        /// </summary>
        /// <typeparam name="T">The <see langword="class"/> of the elements of <paramref name="args"/></typeparam>
        /// <param name="args">An array <typeparamref name="T"/> of parameters</param>
        public static void Run<T>(params T[] args)
        {
            // Requires a public parameterless constructor; a TClass that is not a JVMBridgeBase
            // gives null and fails on the next line.
            JVMBridgeBase instance = Activator.CreateInstance(typeof(TClass)) as JVMBridgeBase;
            // Execute decides how the class is run.
            instance.Execute<T>(args);
        }
        /// <summary>
        /// Executes the main method of <typeparamref name="TClass"/> class
        /// </summary>
        /// <typeparam name="T">The <see langword="class"/> of the elements of <paramref name="args"/></typeparam>
        /// <param name="className">The fully qualified name of the class defining the method "<b><c>static void main(String[] params)</c></b>" to be called.</param>
        /// <param name="staticClass">If <see langword="true"/> this <paramref name="className"/> will be managed as a <see langword="static"/> class</param>
        /// <param name="args">An array <typeparamref name="T"/> of parameters</param>
        public static void Run<T>(string className, bool staticClass = false, params T[] args)
        {
            // Requires a public constructor taking a string and a bool; any other shape throws
            // MissingMethodException.
            JVMBridgeBase instance = Activator.CreateInstance(typeof(TClass), className, staticClass) as JVMBridgeBase;
            // Execute decides how the class is run.
            instance.Execute<T>(args);
        }
    }
}
