using System;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    internal partial class JniWrapper
    {
        /// <summary>
        /// Creates a JVM through JNI_CreateJavaVM of <paramref name="vmDll"/>, or reuses one already created in the process
        /// </summary>
        public JniWrapper(ISetupJVMWrapper setupJVMWrapper, string vmDll, bool vmReuse, bool useCache, IEnumerable<JavaOption> options)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attaches the current thread to an existing JVM
        /// </summary>
        public JniWrapper(IntPtr javaVM, bool useCache, bool demonized)
        {
            throw new NotImplementedException();
        }

        public JavaType GetClassByName(IntPtr jniClass, IntPtr reflectedClass, string name, bool freeReference = true) => throw new NotImplementedException();

        public void Dispose() => throw new NotImplementedException();
    }
}
