/*
 * Wraps a reference to a JVM array so .NET code can count, read, write and convert its elements,
 * through typed members or through dynamic binding. The constructor takes a reference of its own,
 * which the finalizer releases, and each access goes through the IJniWrapper in _vm. The member
 * type in _arrayType picks the path. Primitive members are copied whole into a .NET array on each
 * access, nested arrays become new JavaArray wrappers and other elements become JavaObject
 * wrappers. Element references fetched with GetArray are released once used, and JavaException is
 * rethrown as the bridge's own exception through JCOBridgeExtensions.Convert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Deriving from DynamicObject lets dynamic callers write a[i], a[i] = v and a.length; the
    /// typed members serve static callers.
    /// </summary>
    internal sealed class JavaArray : DynamicObject, IJavaArray
    {
        private readonly bool _setGlobal;

        /// <summary>
        /// Holds this wrapper's own reference, not the pointer the caller passed in, so the caller
        /// keeps ownership of its reference and the finalizer releases only this one.
        /// </summary>
        private readonly IntPtr _arrayPtr;

        private readonly IJniWrapper _vm;

        /// <summary>
        /// Holds the member type that picks the conversion path in the indexer, ToPrimitive and
        /// Box.
        /// </summary>
        private readonly ArrayType _arrayType;
        /// <summary>
        /// The caller's reference is not consumed: a fresh global or local reference is made from
        /// it, so the caller may delete arrayPtr straight after, as the indexer does with element
        /// references.
        /// </summary>
        public JavaArray(IJniWrapper vm, IntPtr arrayPtr, ArrayType arrayType, bool setGlobal)
        {
            _vm = vm;
            _setGlobal = setGlobal;
            _arrayPtr = arrayPtr;
            if (_setGlobal)
            {
                _arrayPtr = _vm.NewGlobalRef(arrayPtr);
            }
            else
            {
                _arrayPtr = _vm.NewLocalRef(arrayPtr);
            }
            _arrayType = arrayType;
        }

        /// <summary>
        /// Releases the reference taken in the constructor; exceptions are swallowed because an
        /// exception escaping a finalizer ends the process.
        /// </summary>
        ~JavaArray()
        {
            try
            {
                _vm.DeleteRef(_arrayPtr);
            }
            catch { } // cannot do something
        }

        /// <summary>
        /// Returns the wrapper's own reference, which stays usable only while this wrapper is
        /// alive, since the finalizer deletes it.
        /// </summary>
        public IntPtr Pointer => _arrayPtr;

        public ArrayType ArrayType => _arrayType;

        /// <summary>
        /// Gives an empty string when the constructor received no array type.
        /// </summary>
        public string JniClassName => JVMType?.JniClassName ?? string.Empty;

        public IJavaType JVMType => _arrayType;

        /// <summary>
        /// Enumerates through the indexer, starting before the first element at position -1.
        /// </summary>
        private class JavaArrayEnumerator : IEnumerator
        {
            private JavaArray _array;
            private int position = -1;
            public JavaArrayEnumerator(JavaArray jArray)
            {
                _array = jArray;
            }

            public object Current
            {
                get
                {
                    // An out-of-range position, such as reading Current at -1 before the first
                    // MoveNext, surfaces as InvalidOperationException, as the IEnumerator contract
                    // expects; other exceptions pass through.
                    try
                    {
                        return _array[position];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            /// <summary>
            /// Length is asked of the JVM on each step, so an array of length 3 yields positions 0,
            /// 1 and 2 and then false at 3.
            /// </summary>
            public bool MoveNext()
            {
                position++;
                return (position < _array.Length);
            }

            public void Reset()
            {
                position = -1;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new JavaArrayEnumerator(this);
        }

        /// <summary>
        /// Each read goes to the JVM; a primitive member copies the whole Java array into .NET and
        /// indexes the copy, so reading one element of an n-element array costs a copy of n values.
        /// </summary>
        public object this[int index]
        {
            get
            {
                try
                {
                    object ret;
                    if (_arrayType.MemberType is PrimitiveType memberAsPrimitive)
                    {
                        switch (memberAsPrimitive.Kind)
                        {
                            case PrimitiveType.PrimitiveTypeKind.Boolean:
                                ret = this._vm.GetBooleanArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Byte:
                                ret = this._vm.GetByteArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Char:
                                ret = this._vm.GetCharArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Double:
                                ret = this._vm.GetDoubleArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Float:
                                ret = this._vm.GetFloatArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Int:
                                ret = this._vm.GetIntArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Long:
                                ret = this._vm.GetLongArray(this._arrayPtr)[index];
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Short:
                                ret = this._vm.GetShortArray(this._arrayPtr)[index];
                                break;
                            default:
                                throw new InvalidOperationException(@"Unknown primitive kind: " + memberAsPrimitive.Kind);
                        }
                    }
                    else if (_arrayType.MemberType is ArrayType memberAsArray)
                    {
                        // GetArray returns one reference per element; the finally block releases
                        // every one except the requested index, which is released right after
                        // wrapping.
                        IntPtr[] array = null;
                        try
                        {
                            array = _vm.GetArray(_arrayPtr);

                            // The nested wrapper takes a global reference of its own to the
                            // element, so the element reference is released too.
                            ret = new JavaArray(_vm, array[index], memberAsArray, true);
                            _vm.DeleteRef(array[index]);
                        }
                        finally
                        {
                            for (int i = 0; (i < array.Length); i++)
                            {
                                if (index != i)
                                {
                                    _vm.DeleteRef(array[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For object elements only the requested reference survives the finally
                        // block; the others are released before the JavaObject is built.
                        IntPtr ptr;
                        IntPtr[] array = null;
                        try
                        {
                            array = _vm.GetArray(_arrayPtr);
                            ptr = array[index];
                        }
                        finally
                        {
                            for (int i = 0; (i < array.Length); i++)
                            {
                                if (index != i)
                                {
                                    _vm.DeleteRef(array[i]);
                                }
                            }
                        }

                        // For a null element (IntPtr.Zero) the array's member class is handed to
                        // JavaObject, since there is no object to take a class from; any other
                        // element gets null. After wrapping, ptr itself is released.
                        ret = new JavaObject(_vm, ptr, (ptr == IntPtr.Zero) ? (JavaClass)_arrayType.MemberType : null, true);
                        _vm.DeleteRef(ptr);
                    }

                    return ret;
                }
                catch (JavaException jex)
                {
                    // JavaException comes out as the exception Convert builds; others, such as
                    // IndexOutOfRangeException from the .NET copy, pass through unchanged.
                    throw JCOBridgeExtensions.Convert(jex);
                }
            }
            // A primitive write reads the whole array, changes one slot of the copy and hands the
            // copy back with the index and a count of 1. The casts unbox, so value must be boxed
            // as exactly the member's .NET type: a boxed int written to a long array throws
            // InvalidCastException.
            set
            {
                try
                {
                    if (this._arrayType.MemberType is PrimitiveType memberAsPrimitive)
                    {
                        switch (memberAsPrimitive.Kind)
                        {
                            case PrimitiveType.PrimitiveTypeKind.Boolean:
                                {
                                    var booleanArray = this._vm.GetBooleanArray(this._arrayPtr);
                                    booleanArray[index] = ((bool)(value));

                                    this._vm.SetBooleanArray(this._arrayPtr, index, 1, booleanArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Byte:
                                {
                                    var byteArray = this._vm.GetByteArray(this._arrayPtr);
                                    byteArray[index] = ((byte)(value));

                                    this._vm.SetByteArray(this._arrayPtr, index, 1, byteArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Char:
                                {
                                    var charArray = this._vm.GetCharArray(this._arrayPtr);
                                    charArray[index] = ((char)(value));

                                    this._vm.SetCharArray(this._arrayPtr, index, 1, charArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Double:
                                {
                                    var doubleArray = this._vm.GetDoubleArray(this._arrayPtr);
                                    doubleArray[index] = ((double)(value));

                                    this._vm.SetDoubleArray(this._arrayPtr, index, 1, doubleArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Float:
                                {
                                    var floatArray = this._vm.GetFloatArray(this._arrayPtr);
                                    floatArray[index] = ((float)(value));

                                    this._vm.SetFloatArray(this._arrayPtr, index, 1, floatArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Int:
                                {
                                    var intArray = this._vm.GetIntArray(this._arrayPtr);
                                    intArray[index] = ((int)(value));

                                    this._vm.SetIntArray(this._arrayPtr, index, 1, intArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Long:
                                {
                                    var longArray = this._vm.GetLongArray(this._arrayPtr);
                                    longArray[index] = ((long)(value));

                                    this._vm.SetLongArray(this._arrayPtr, index, 1, longArray);
                                }
                                break;
                            case PrimitiveType.PrimitiveTypeKind.Short:
                                {
                                    var shortArray = this._vm.GetShortArray(this._arrayPtr);
                                    shortArray[index] = ((short)(value));

                                    this._vm.SetShortArray(this._arrayPtr, index, 1, shortArray);
                                }
                                break;
                            default:
                                throw new InvalidOperationException(@"Unknown primitive kind: " + memberAsPrimitive.Kind);
                        }
                    }
                    else if ((this._arrayType.MemberType is ArrayType) && (value is JavaArray jArray))
                    {
                        this._vm.SetArray(this._arrayPtr, index, jArray.Pointer);
                    }
                    else if (value is JavaObject jObject)
                    {
                        this._vm.SetArray(this._arrayPtr, index, jObject.Pointer);
                    }
                    else
                    {
                        // null, a string, a boxed primitive or a .NET array go in as a new local reference.
                        var temps = new List<IntPtr>();
                        // ToJObject records any local references it creates in temps, and the
                        // finally deletes them even when SetArray throws.
                        try { this._vm.SetArray(this._arrayPtr, index, JavaClass.ToJObject(_vm, value, _arrayType.MemberType, temps)); }
                        finally { temps.ForEach(_vm.DeleteLocalRef); }
                    }
                }
                catch (JavaException jex)
                {
                    throw JCOBridgeExtensions.Convert(jex);
                }
            }
        }

        /// <summary>
        /// Asked of the JVM on every call; nothing is cached.
        /// </summary>
        public int Length
        {
            get
            {
                try
                {
                    return this._vm.GetArrayLength(_arrayPtr);
                }
                catch (JavaException jex)
                {
                    throw JCOBridgeExtensions.Convert(jex);
                }
            }
        }

        /// <summary>
        /// Method form of the indexer, with the same conversion paths and exceptions.
        /// </summary>
        public object Get(int index)
        {
            try
            {
                return this[index];
            }
            catch (JavaException jex)
            {
                throw JCOBridgeExtensions.Convert(jex);
            }
        }

        public void Set(int index, object value)
        {
            try
            {
                this[index] = value;
            }
            catch (JavaException jex)
            {
                throw JCOBridgeExtensions.Convert(jex);
            }
        }
        /// <summary>
        /// Converts the whole Java array at once. Primitive members map straight to bool[], byte[],
        /// char[], double[], float[], int[], long[] or short[]; primitive-convertible classes are
        /// unboxed element by element; other classes assignable from java/lang/Object give
        /// IJavaObject[]. Nested arrays throw NotImplementedException and other member types throw
        /// InvalidOperationException.
        /// </summary>
        public object ToPrimitive()
        {
            try
            {
                object ret;

                if (_arrayType.MemberType is PrimitiveType memberAsPrimitive)
                {
                    switch (memberAsPrimitive.Kind)
                    {
                        case PrimitiveType.PrimitiveTypeKind.Boolean:
                            ret = this._vm.GetBooleanArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Byte:
                            ret = this._vm.GetByteArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Char:
                            ret = this._vm.GetCharArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Double:
                            ret = this._vm.GetDoubleArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Float:
                            ret = this._vm.GetFloatArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Int:
                            ret = this._vm.GetIntArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Long:
                            ret = this._vm.GetLongArray(this._arrayPtr);
                            break;
                        case PrimitiveType.PrimitiveTypeKind.Short:
                            ret = this._vm.GetShortArray(this._arrayPtr);
                            break;
                        default:
                            throw new InvalidOperationException(@"Unknown primitive kind: " + memberAsPrimitive.Kind);
                    }
                }
                else if (_arrayType.MemberType is ArrayType memberAsArray)
                {
                    throw new NotImplementedException(@"To be completed.");
                }
                else if (_arrayType.MemberType is JavaClass memberAsClass)
                {
                    // The boxed types are tried in a fixed order and the first assignable one
                    // wins.
                    if (memberAsClass.IsPrimitiveConvertible)
                    {
                        // The order is Boolean, Byte, Char, Double, Float, Int, Long, Short, then
                        // java/lang/String, so a member class that accepts more than one of them
                        // is converted as the earliest.
                        if (memberAsClass.IsAssignableFrom(PrimitiveType.Boolean(_vm)))
                        {
                            ret = GetArrayOf<bool>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Byte(_vm)))
                        {
                            ret = GetArrayOf<byte>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Char(_vm)))
                        {
                            ret = GetArrayOf<char>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Double(_vm)))
                        {
                            ret = GetArrayOf<double>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Float(_vm)))
                        {
                            ret = GetArrayOf<float>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Int(_vm)))
                        {
                            ret = GetArrayOf<int>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Long(_vm)))
                        {
                            ret = GetArrayOf<long>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(PrimitiveType.Short(_vm)))
                        {
                            ret = GetArrayOf<short>(_vm, _arrayPtr);
                        }
                        else if (memberAsClass.IsAssignableFrom(_vm.GetClassByName(@"java/lang/String")))
                        {
                            // Null Java elements become null strings, so a three-element array
                            // with a null in the middle gives { "a", null, "c" }; every fetched
                            // reference is released in finally.
                            List<string> stringOut = new List<string>();
                            IntPtr[] array = null;
                            try
                            {
                                array = _vm.GetArray(_arrayPtr);

                                foreach (IntPtr objPtr in array)
                                {
                                    stringOut.Add(objPtr == IntPtr.Zero ? null : _vm.GetString(objPtr));
                                }

                                ret = stringOut.ToArray();
                            }
                            finally
                            {
                                for (int i = 0; (i < array.Length); i++)
                                {
                                    _vm.DeleteRef(array[i]);
                                }
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException($@"Cannot convert {memberAsClass.JniClassName}");
                        }
                    }
                    else if (memberAsClass.IsAssignableFrom(_vm.GetClassByName(@"java/lang/Object")))
                    {
                        List<IJavaObject> objectOut = new List<IJavaObject>();
                        IntPtr[] array = null;
                        try
                        {
                            array = _vm.GetArray(_arrayPtr);

                            foreach (IntPtr objPtr in array)
                            {
                                // Each JavaObject is built before the finally block releases the
                                // fetched references.
                                objectOut.Add(new JavaObject(_vm, objPtr, true));
                            }

                            ret = objectOut.ToArray();
                        }
                        finally
                        {
                            for (int i = 0; (i < array.Length); i++)
                            {
                                _vm.DeleteRef(array[i]);
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException($@"Cannot convert {memberAsClass.JniClassName}");
                    }
                }
                else
                {
                    throw new InvalidOperationException(@"Cannot convert ");
                }
                return ret;
            }
            catch (JavaException jex)
            {
                throw JCOBridgeExtensions.Convert(jex);
            }
        }

        /// <summary>
        /// Unboxes a Java object array into T[] one element at a time, releasing all fetched
        /// element references in finally.
        /// </summary>
        private static T[] GetArrayOf<T>(IJniWrapper vm, IntPtr arrayPointer)
        {
            IntPtr[] array = null;
            Type t = typeof(T);
            try
            {
                array = vm.GetArray(arrayPointer);

                T[] unboxed = new T[array.Length];

                for (int i = 0; (i < array.Length); i++)
                {
                    IntPtr ptr = array[i];

                    // When the wrapper reports a JVM type, the value comes from its ToPrimitive.
                    // Otherwise T's public static Parse is tried on the text of the pointer value,
                    // and default(T) is kept if that throws: for IntPtr.Zero the text is "0",
                    // giving 0 for int and, since bool.Parse rejects "0", false for bool.
                    JavaObject jObj = new JavaObject(vm, ptr, false);
                    if (jObj.JVMType != null)
                    {
                        unboxed[i] = (T)jObj.ToPrimitive();
                    }
                    else
                    {
                        T parsed = default(T);
                        try
                        {
                            parsed = (T)t.InvokeMember(@"Parse", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public, null, null, new object[] { ptr.ToString() });
                        }
                        catch
                        {
                            // conversion not completed 
                        }
                        finally
                        {
                            unboxed[i] = parsed;
                        }
                    }
                }

                return unboxed.ToArray();
            }
            finally
            {
                for (int i = 0; (i < array.Length); i++)
                {
                    vm.DeleteRef(array[i]);
                }
            }
        }

        /// <summary>
        /// Builds a new Java object array of the member's box class from a primitive array: the
        /// values are copied out, each is boxed through boxClass.Box, and NewObjectArray builds the
        /// result from those pointers, so an int array {1, 2} gives a two-element array of box
        /// objects. A member type that is not primitive fails the cast with InvalidCastException.
        /// </summary>
        internal IntPtr Box()
        {
            PrimitiveType memberAsPrimitive = (PrimitiveType)_arrayType.MemberType;
            JavaClass boxClass = memberAsPrimitive.GetBoxClass();

            IntPtr[] retArray;
            switch (memberAsPrimitive.Kind)
            {
                case PrimitiveType.PrimitiveTypeKind.Boolean:
                    retArray = this._vm.GetBooleanArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Byte:
                    retArray = this._vm.GetByteArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Char:
                    retArray = this._vm.GetCharArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Double:
                    retArray = this._vm.GetDoubleArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Float:
                    retArray = this._vm.GetFloatArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Int:
                    retArray = this._vm.GetIntArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Long:
                    retArray = this._vm.GetLongArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                case PrimitiveType.PrimitiveTypeKind.Short:
                    retArray = this._vm.GetShortArray(this._arrayPtr).Select(b => boxClass.Box(b, memberAsPrimitive).ToIntPtr()).ToArray();
                    break;
                default:
                    throw new InvalidOperationException(@"Unknown primitive kind: " + memberAsPrimitive.Kind);
            }

            return boxClass.NewObjectArray(retArray);
        }

        /// <summary>
        /// The cast is a reference cast of the whole array, not an unboxing, so T must match what
        /// ToPrimitive yields, such as int[] for an int member, or InvalidCastException is thrown.
        /// </summary>
        public T ToPrimitive<T>() => (T)ToPrimitive();

        /// <summary>
        /// Gives the same result and exceptions as ToPrimitive.
        /// </summary>
        public object ToArray()
        {
            try
            {
                return ToPrimitive();
            }
            catch (JavaException jex)
            {
                throw JCOBridgeExtensions.Convert(jex);
            }
        }

        /// <summary>
        /// Only the member name length is handled, compared ignoring case, so length, Length and
        /// LENGTH all read the JVM array length; other names go to DynamicObject, whose default
        /// returns false.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            try
            {
                if (string.Equals(binder.Name, "length", StringComparison.OrdinalIgnoreCase))
                {
                    result = this._vm.GetArrayLength(_arrayPtr);
                    return true;
                }

                return base.TryGetMember(binder, out result);
            }
            catch (Exception ex)
            {
                // The exception is recorded on the wrapper with StoreException before it is
                // rethrown to the binder.
                JVMWrapperHelper.StoreException(_vm, ex);
                throw;
            }
        }

        /// <summary>
        /// Only the first index is used and it must be a boxed int: a long index fails the unboxing
        /// cast with InvalidCastException, which, like errors from the indexer, is stored and
        /// rethrown.
        /// </summary>
        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            try
            {
                int intIndex = (int)indexes[0];
                this[intIndex] = value;
                return true;
            }
            catch (Exception ex)
            {
                JVMWrapperHelper.StoreException(_vm, ex);
                throw;
            }
        }

        /// <summary>
        /// Same index rules as TrySetIndex; the element comes back converted as the indexer getter
        /// converts it.
        /// </summary>
        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            try
            {
                int intIndex = (int)indexes[0];
                result = this[intIndex];
                return true;
            }
            catch (Exception ex)
            {
                JVMWrapperHelper.StoreException(_vm, ex);
                throw;
            }
        }
    }
}
