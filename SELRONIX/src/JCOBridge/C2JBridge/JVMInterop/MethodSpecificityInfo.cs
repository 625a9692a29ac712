/*
 * Holds what one Java method candidate needs for a call: its method pointer, parameter types,
 * per-parameter boxing flags and varargs data. CompareTo orders candidates by how narrow their
 * parameter types are, using IsAssignableFrom pairwise. MethodComparer keys methods by name and
 * parameter JNI class names and also compares such keys for hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    internal class MethodSpecificityInfo : IComparable<MethodSpecificityInfo>
    {
        private readonly IntPtr _methodPointer;

        private readonly bool[] _needBoxing;

        private readonly JavaType[] _parameterTypes;

        private readonly bool _isVarArgs;

        private readonly int _paramCount;

        private readonly JavaType _varArgType;

        private readonly bool[] _varArgNeedBoxing;

        private readonly bool _lastMatchFormalType;

        /// <summary>
        /// Copies field by field; the arrays are shared, not cloned, so changing an element of
        /// NeedBoxing through one instance shows in the other.
        /// </summary>
        public MethodSpecificityInfo(MethodSpecificityInfo reference)
        {
            this._methodPointer = reference._methodPointer;
            this._needBoxing = reference._needBoxing;
            this._parameterTypes = reference._parameterTypes;
            this._isVarArgs = reference._isVarArgs;
            this._paramCount = reference._paramCount;
            this._varArgType = reference._varArgType;
            this._varArgNeedBoxing = reference._varArgNeedBoxing;
            this._lastMatchFormalType = reference._lastMatchFormalType;
        }

        public MethodSpecificityInfo(IntPtr methodPointer, bool[] needBoxing, JavaType[] parameterTypes, bool isVarArgs, int paramCount, JavaType varArgType, bool[] varArgNeedBoxing, bool lastMatchFormalType)
        {
            this._methodPointer = methodPointer;
            this._needBoxing = needBoxing;
            this._parameterTypes = parameterTypes;
            this._isVarArgs = isVarArgs;
            this._paramCount = paramCount;
            this._varArgType = varArgType;
            this._varArgNeedBoxing = varArgNeedBoxing;
            this._lastMatchFormalType = lastMatchFormalType;
        }

        public IntPtr MethodPointer => this._methodPointer;

        public bool[] NeedBoxing => this._needBoxing;

        public JavaType[] ParameterTypes => _parameterTypes;

        public bool IsVarArgs => this._isVarArgs;

        public int ParamCount => this._paramCount;

        /// <summary>
        /// Returns null for a non-varargs method even if a type was passed to the constructor.
        /// </summary>
        public JavaType VarArgType => this._isVarArgs ? this._varArgType : null;

        public bool[] VarArgNeedBoxing => this._varArgNeedBoxing;

        public bool LastMatchFormalType => this._lastMatchFormalType;

        /// <summary>
        /// Returns -1 when this method's parameters are all narrower, 1 when all wider, and 0 when
        /// they are equal, unrelated or any parameter type is null. Example: this (Object) against
        /// other (String), where Object accepts String but not the reverse, gives 1, so an
        /// ascending sort puts the String overload first. Zip compares only as many parameters as
        /// the shorter list has.
        /// </summary>
        public int CompareTo(MethodSpecificityInfo other)
        {
            if (_parameterTypes.Any(t => t == null) || other._parameterTypes.Any(t => t == null))
            {
                return 0;
            }

            bool thisGreaterThanOther = _parameterTypes.Zip(other._parameterTypes, (t1, t2) => t1.IsAssignableFrom(t2)).All(b => b);
            bool otherGreaterThanThis = _parameterTypes.Zip(other._parameterTypes, (t1, t2) => t2.IsAssignableFrom(t1)).All(b => b);

            if (thisGreaterThanOther == otherGreaterThanThis)
            {
                return 0;
            }

            if (thisGreaterThanOther)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// One type serves as a key, a tuple of method name and parameter JNI class names, and as the
    /// comparer for such keys; the parameterless constructor gives an instance with null items,
    /// usable as the comparer.
    /// </summary>
    internal class MethodComparer : Tuple<string, IEnumerable<string>>, IEqualityComparer<Tuple<string, IEnumerable<string>>>
    {
        public MethodComparer() : base(null, null) { }

        /// <summary>
        /// The parameter names come from a lazy Select, so JniClassName is read again each time
        /// Item2 is enumerated.
        /// </summary>
        public MethodComparer(string methodName, IEnumerable<JavaType> parameterTypes) : base(methodName, parameterTypes.Select(p => p.JniClassName)) { }

        /// <summary>
        /// Two keys are equal when the names match ordinally and the parameter name sequences have
        /// the same length and the same names in the same order; (m, [I]) and (m, [J]) differ.
        /// </summary>
        public bool Equals(Tuple<string, IEnumerable<string>> x, Tuple<string, IEnumerable<string>> y)
        {
            if (!string.Equals(x.Item1, y.Item1))
            {
                return false;
            }
            if (x.Item2.Count() != y.Item2.Count())
            {
                return false;
            }
            for (int i = 0; (i < x.Item2.Count()); i++)
            {
                if (!string.Equals(x.Item2.ElementAt(i), y.Item2.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Concatenates the name and parameter names before hashing, so equal keys hash alike; a
        /// null parameter sequence adds nothing. Different keys can still collide, as ("ab", [])
        /// and ("a", ["b"]) both hash "ab", which Equals then tells apart.
        /// </summary>
        public int GetHashCode(Tuple<string, IEnumerable<string>> obj)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(obj.Item1);
            if (obj.Item2 != null)
            {
                foreach (var item in obj.Item2)
                {
                    sb.Append(item);
                }
            }

            return sb.ToString().GetHashCode();
        }
    }
}
