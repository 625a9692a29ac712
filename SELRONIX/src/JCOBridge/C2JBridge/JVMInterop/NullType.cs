/*
 * Describes a Java type that has no name, JNI class name or superclass, and accepts any other type
 * as assignable to it. Every construction, method call and field read or write on it, in both the
 * plain and Declared forms, throws NotSupportedException. So only its type queries return results.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    class NullType : JavaType
    {
        /// <summary>
        /// The argument is never examined, so this is true for every input, null included.
        /// </summary>
        public override bool IsAssignableFrom(JavaType other)
        {
            return true;
        }

        public override bool IsArray => false;

        /// <summary>
        /// Name, JniClassName and SuperClass are all null rather than empty, so callers that format
        /// or look up by these must handle null.
        /// </summary>
        public override string Name => null;

        public override string JniClassName => null;

        public override IJavaType SuperClass => null;

        /// <summary>
        /// Throws before any argument is looked at, so even an empty argument list fails.
        /// </summary>
        public override IJavaObject New(params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override object Invoke(string methodName, params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override TReturn Invoke<TReturn>(string methodName, params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override object GetField(string fieldName)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override TReturn GetField<TReturn>(string fieldName)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override void SetField(string fieldName, object val)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        /// <summary>
        /// The Declared variants fail the same way as the plain ones, with the same message.
        /// </summary>
        public override IDeclaredJavaObject DeclaredNew(params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override object DeclaredInvoke(string methodName, params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override IJavaObject GetDeclaredField(string fieldName)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }

        public override void SetDeclaredField(string fieldName, object val)
        {
            throw new NotSupportedException("Operation not available on the null type.");
        }
    }
}
