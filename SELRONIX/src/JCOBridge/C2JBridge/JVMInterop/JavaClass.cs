/*
 * Models one Java class for the bridge. It holds a global reference to the class, reads its
 * constructors, methods and fields by reflection on first use and caches them, picks the overload
 * that fits the .NET arguments, and issues the matching typed JNI call. Public members wrap the
 * work in Checked so Java exceptions surface as bridge exceptions. A call runs Resolve, then
 * ToJValues, which converts arguments and records each local reference it creates in a temps list,
 * then a Call, Get or Set chosen by the return or field type. The finally blocks delete the temps.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// A Java class: finds its constructors, methods and fields by reflection, picks the overload with
    /// <see cref="MethodSpecificityInfo"/> and calls it through JNI; it also converts values between .NET and Java
    /// </summary>
    internal class JavaClass : JavaType
    {
        /// <summary>
        /// The static bit of the Java modifiers, tested against getModifiers for both methods and
        /// fields.
        /// </summary>
        const int StaticModifier = 0x0008;

        /// <summary>
        /// A constructor (named "&lt;init&gt;") or a method; <see cref="ReturnType"/> is <see langword="null"/> for void
        /// </summary>
        class JavaMember
        {
            public string Name;
            /// <summary>
            /// The jmethodID obtained with FromReflectedMethod, passed to the Call and NewObject
            /// functions.
            /// </summary>
            public IntPtr Id;
            /// <summary>
            /// Parameter types in declaration order; for a variable-arity member the last one is an
            /// ArrayType, which Resolve relies on.
            /// </summary>
            public JavaType[] Parameters;
            public bool IsVarArgs;
            /// <summary>
            /// Always false for constructors; Resolve admits non-static methods only for instance
            /// calls.
            /// </summary>
            public bool IsStatic;
            public JavaType ReturnType;
        }

        /// <summary>
        /// A field as cached by Field: its jfieldID, its Java type (which selects the typed Get or
        /// Set call) and whether it is static.
        /// </summary>
        class JavaField
        {
            public IntPtr Id;
            public JavaType Type;
            public bool IsStatic;
        }

        protected readonly IJniWrapper _vm;
        /// <summary>
        /// Global reference to the class, so it stays valid across JNI frames; every static call
        /// and NewObject targets it.
        /// </summary>
        readonly IntPtr _jniClass;
        readonly string _name;
        /// <summary>
        /// Guards _members, _fields and _resolved; reflection runs under it, so each member list is
        /// built only once.
        /// </summary>
        readonly object _membersLock = new object();
        /// <summary>
        /// Keyed by "constructors" or "methods", with " declared" appended for the declared
        /// variant, so at most four lists exist.
        /// </summary>
        readonly Dictionary<string, List<JavaMember>> _members = new Dictionary<string, List<JavaMember>>();
        /// <summary>
        /// Keyed by field name, prefixed "declared " for declared lookups, so the two lookups of
        /// one name are cached separately.
        /// </summary>
        readonly Dictionary<string, JavaField> _fields = new Dictionary<string, JavaField>();
        /// <summary>
        /// With <see cref="IJniWrapperExtension.UseCache"/>, the overload chosen for a name and the argument types
        /// </summary>
        readonly Dictionary<Tuple<string, IEnumerable<string>>, Tuple<MethodSpecificityInfo, JavaMember>> _resolved = new Dictionary<Tuple<string, IEnumerable<string>>, Tuple<MethodSpecificityInfo, JavaMember>>(new MethodComparer());
        /// <summary>
        /// Method ID of the static valueOf, fetched on the first Box call and reused afterwards.
        /// </summary>
        IntPtr _valueOf;

        /// <summary>
        /// Loads <paramref name="className"/> (dot or slash form) with Class.forName through the system class loader
        /// </summary>
        public JavaClass(IJniWrapper vm, string className)
        {
            _vm = vm;
            // Class.forName needs the dot form, e.g. "java/util/List" becomes "java.util.List".
            _name = className.Replace('/', '.');
            // initialize is true, so the class's static initialisers run here.
            IntPtr cls = vm.JClassClass.ForName(_name, true, vm.JClassLoaderClass.GetSystemClassLoader());
            // The local reference from forName is promoted to a global one and then deleted, so
            // only the global reference is held.
            _jniClass = vm.NewGlobalRef(cls);
            vm.DeleteLocalRef(cls);
        }

        /// <summary>
        /// Wraps <paramref name="jniClass"/>, or <paramref name="reflectedClass"/> when it is zero, in a global reference of its own;
        /// a <see langword="null"/> <paramref name="name"/> is read with Class.getName
        /// </summary>
        public JavaClass(IJniWrapper vm, IntPtr jniClass, IntPtr reflectedClass, string name)
        {
            _vm = vm;
            // jniClass takes precedence when both references are given.
            IntPtr cls = jniClass != IntPtr.Zero ? jniClass : reflectedClass;
            _name = (name ?? vm.JClassClass.GetName(cls)).Replace('/', '.');
            // Only a new global reference is taken; cls itself is not deleted here.
            _jniClass = vm.NewGlobalRef(cls);
        }

        public IntPtr JniClass => _jniClass;

        public override bool IsAssignableFrom(JavaType other)
        {
            switch (other)
            {
                // The null type fits any reference type.
                case NullType _: return true;
                case JavaClass cls: return _vm.IsAssignableFrom(cls._jniClass, _jniClass);
                // A primitive fits when its boxing class does, e.g. int fits Object, Number and
                // Integer.
                case PrimitiveType primitive: return IsAssignableFrom(primitive.GetBoxClass());
                // Among classes, an array is assignable only to Object, Cloneable and
                // Serializable.
                case ArrayType _: return _name == "java.lang.Object" || _name == "java.lang.Cloneable" || _name == "java.io.Serializable";
                default: return false;
            }
        }

        public override bool IsArray => false;
        /// <summary>
        /// True for java.lang.String and the boxing classes
        /// </summary>
        public override bool IsPrimitiveConvertible => _name == "java.lang.String" || PrimitiveType.FromBoxClassName(_vm, JniClassName) != null;
        public override string Name => _name;
        public override string JniClassName => _name.Replace('.', '/');
        public override IJavaType SuperClass => _vm.GetSuperclass(JniClassName);

        /// <summary>
        /// Every public operation goes through Checked so that a JavaException is converted before
        /// it reaches the caller; IntPtr.Zero as the object selects static members.
        /// </summary>
        public override IJavaObject New(params object[] args) => Checked(() => NewObject(false, args));
        public override object Invoke(string methodName, params object[] args) => Checked(() => InvokeMethod(IntPtr.Zero, methodName, false, args));
        public override TReturn Invoke<TReturn>(string methodName, params object[] args) => ConvertTo<TReturn>(Invoke(methodName, args));
        public override object GetField(string fieldName) => Checked(() => GetFieldValue(IntPtr.Zero, fieldName, false));
        public override TReturn GetField<TReturn>(string fieldName) => ConvertTo<TReturn>(GetField(fieldName));
        public override void SetField(string fieldName, object val) => Checked(() => SetFieldValue(IntPtr.Zero, fieldName, false, val));
        public override IDeclaredJavaObject DeclaredNew(params object[] args) => Checked(() => NewObject(true, args));
        public override object DeclaredInvoke(string methodName, params object[] args) => Checked(() => InvokeMethod(IntPtr.Zero, methodName, true, args));
        public override TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args) => ConvertTo<TReturn>(DeclaredInvoke(methodName, args));
        /// <summary>
        /// The result must be an IJavaObject, so AsJavaObject boxes a primitive field value.
        /// </summary>
        public override IJavaObject GetDeclaredField(string fieldName) => Checked(() => AsJavaObject(_vm, GetFieldValue(IntPtr.Zero, fieldName, true)));
        public override void SetDeclaredField(string fieldName, object val) => Checked(() => SetFieldValue(IntPtr.Zero, fieldName, true, val));

        /// <summary>
        /// Dynamic operations map onto the static members of the class. Arguments pass through
        /// ToNative first, and TryDynamic unwraps String and boxed results.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result) => TryDynamic(_vm, () => Invoke(binder.Name, args.ToNative()), out result);
        public override bool TryGetMember(GetMemberBinder binder, out object result) => TryDynamic(_vm, () => GetField(binder.Name), out result);
        public override bool TrySetMember(SetMemberBinder binder, object value) => TryDynamic(_vm, () => { SetField(binder.Name, value.ToNative()); return null; }, out _);

        /// <summary>
        /// Boxes <paramref name="primitiveValue"/> with the static valueOf of this boxing class: the result holds a new local reference
        /// </summary>
        public JValue Box(JValue primitiveValue, PrimitiveType primitiveType)
        {
            // The signature is built from the primitive and this class, e.g. int with
            // java.lang.Integer gives (I)Ljava/lang/Integer;. The ID is cached, so the
            // primitiveType of the first call fixes the signature used afterwards.
            if (_valueOf == IntPtr.Zero) _valueOf = _vm.GetStaticMethodID(_jniClass, "valueOf", "(" + primitiveType.JniClassName + ")L" + JniClassName + ";");
            return _vm.CallStaticObjectMethod(_jniClass, _valueOf, primitiveValue);
        }

        public IntPtr NewObjectArray(IntPtr[] elements) => _vm.NewObjectArray(_jniClass, elements);

        internal IDeclaredJavaObject NewObject(bool declared, object[] args)
        {
            var temps = new List<IntPtr>();
            try
            {
                // Constructors are resolved under the reserved name "<init>". Passing args by ref
                // lets Resolve replace a null array with an empty one.
                JavaMember ctor = Resolve("<init>", false, declared, ref args, out MethodSpecificityInfo info);
                IntPtr ptr = _vm.NewObject(_jniClass, ctor.Id, ToJValues(info, args, temps));
                // The new local reference joins temps and is deleted in the finally; the
                // JavaObject is created with setGlobal true and holds its own reference.
                temps.Add(ptr);
                return new JavaObject(_vm, ptr, this, true);
            }
            finally { temps.ForEach(_vm.DeleteLocalRef); }
        }

        /// <summary>
        /// Calls the overload of <paramref name="methodName"/> chosen for <paramref name="args"/>: static methods only when
        /// <paramref name="obj"/> is zero. Primitives come back as .NET values, references as <see cref="JavaObject"/>/<see cref="JavaArray"/>
        /// </summary>
        internal object InvokeMethod(IntPtr obj, string methodName, bool declared, object[] args)
        {
            var temps = new List<IntPtr>();
            try
            {
                // instance is true only when obj is non-zero, so a call without an object sees
                // static methods only.
                JavaMember method = Resolve(methodName, obj != IntPtr.Zero, declared, ref args, out MethodSpecificityInfo info);
                JValue[] values = ToJValues(info, args, temps);
                bool s = method.IsStatic;
                // A static method found through an instance call is invoked on the class, not on
                // the object.
                IntPtr target = s ? _jniClass : obj;
                IntPtr id = method.Id;
                // A null or non-primitive return type gives a null Kind and falls through to the
                // object or void branch.
                switch ((method.ReturnType as PrimitiveType)?.Kind)
                {
                    case PrimitiveType.PrimitiveTypeKind.Boolean: return s ? _vm.CallStaticBooleanMethod(target, id, values) : _vm.CallBooleanMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Byte: return s ? _vm.CallStaticByteMethod(target, id, values) : _vm.CallByteMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Char: return s ? _vm.CallStaticCharMethod(target, id, values) : _vm.CallCharMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Double: return s ? _vm.CallStaticDoubleMethod(target, id, values) : _vm.CallDoubleMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Float: return s ? _vm.CallStaticFloatMethod(target, id, values) : _vm.CallFloatMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Int: return s ? _vm.CallStaticIntMethod(target, id, values) : _vm.CallIntMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Long: return s ? _vm.CallStaticLongMethod(target, id, values) : _vm.CallLongMethod(target, id, values);
                    case PrimitiveType.PrimitiveTypeKind.Short: return s ? _vm.CallStaticShortMethod(target, id, values) : _vm.CallShortMethod(target, id, values);
                }
                // A reference result is wrapped by TakeObject, which deletes the local reference
                // that JNI returned.
                if (method.ReturnType != null) return TakeObject(_vm, s ? _vm.CallStaticObjectMethod(target, id, values) : _vm.CallObjectMethod(target, id, values));
                // A null ReturnType marks void, so the call returns null.
                if (s) _vm.CallStaticVoidMethod(target, id, values);
                else _vm.CallVoidMethod(target, id, values);
                return null;
            }
            finally { temps.ForEach(_vm.DeleteLocalRef); }
        }

        /// <summary>
        /// Reads a field: static fields only when <paramref name="obj"/> is zero
        /// </summary>
        internal object GetFieldValue(IntPtr obj, string fieldName, bool declared)
        {
            // staticOnly is set when there is no object, so Field throws for an instance field
            // read without one.
            JavaField field = Field(fieldName, declared, obj == IntPtr.Zero);
            bool s = field.IsStatic;
            IntPtr target = s ? _jniClass : obj;
            switch ((field.Type as PrimitiveType)?.Kind)
            {
                case PrimitiveType.PrimitiveTypeKind.Boolean: return s ? _vm.GetStaticBooleanField(target, field.Id) : _vm.GetBooleanField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Byte: return s ? _vm.GetStaticByteField(target, field.Id) : _vm.GetByteField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Char: return s ? _vm.GetStaticCharField(target, field.Id) : _vm.GetCharField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Double: return s ? _vm.GetStaticDoubleField(target, field.Id) : _vm.GetDoubleField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Float: return s ? _vm.GetStaticFloatField(target, field.Id) : _vm.GetFloatField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Int: return s ? _vm.GetStaticIntField(target, field.Id) : _vm.GetIntField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Long: return s ? _vm.GetStaticLongField(target, field.Id) : _vm.GetLongField(target, field.Id);
                case PrimitiveType.PrimitiveTypeKind.Short: return s ? _vm.GetStaticShortField(target, field.Id) : _vm.GetShortField(target, field.Id);
                // Any non-primitive type, arrays included, is read as a reference and wrapped by
                // TakeObject.
                default: return TakeObject(_vm, s ? _vm.GetStaticObjectField(target, field.Id) : _vm.GetObjectField(target, field.Id));
            }
        }

        internal void SetFieldValue(IntPtr obj, string fieldName, bool declared, object value)
        {
            JavaField field = Field(fieldName, declared, obj == IntPtr.Zero);
            bool s = field.IsStatic;
            IntPtr target = s ? _jniClass : obj;
            var temps = new List<IntPtr>();
            try
            {
                // A primitive field gets the value converted to its .NET type; a reference field
                // gets a JNI reference, and any fresh String, box or array lands in temps. The
                // switch dispatches on that result's runtime type, e.g. a double field ends in
                // SetDoubleField or SetStaticDoubleField. A null value becomes IntPtr.Zero and
                // takes the IntPtr case.
                switch (field.Type is PrimitiveType primitive ? primitive.ToDotNetValue(value) : ToJObject(_vm, value, field.Type, temps))
                {
                    case bool v: if (s) _vm.SetStaticBooleanField(target, field.Id, v); else _vm.SetBooleanField(target, field.Id, v); break;
                    case byte v: if (s) _vm.SetStaticByteField(target, field.Id, v); else _vm.SetByteField(target, field.Id, v); break;
                    case char v: if (s) _vm.SetStaticCharField(target, field.Id, v); else _vm.SetCharField(target, field.Id, v); break;
                    case double v: if (s) _vm.SetStaticDoubleField(target, field.Id, v); else _vm.SetDoubleField(target, field.Id, v); break;
                    case float v: if (s) _vm.SetStaticFloatField(target, field.Id, v); else _vm.SetFloatField(target, field.Id, v); break;
                    case int v: if (s) _vm.SetStaticIntField(target, field.Id, v); else _vm.SetIntField(target, field.Id, v); break;
                    case long v: if (s) _vm.SetStaticLongField(target, field.Id, v); else _vm.SetLongField(target, field.Id, v); break;
                    case short v: if (s) _vm.SetStaticShortField(target, field.Id, v); else _vm.SetShortField(target, field.Id, v); break;
                    case IntPtr v: if (s) _vm.SetStaticObjectField(target, field.Id, v); else _vm.SetObjectField(target, field.Id, v); break;
                }
            }
            finally { temps.ForEach(_vm.DeleteLocalRef); }
        }

        /// <summary>
        /// The public (or declared) constructors or methods of the class, read once by reflection
        /// </summary>
        List<JavaMember> Members(bool constructors, bool declared)
        {
            // e.g. declared methods use the key "methods declared".
            string key = (constructors ? "constructors" : "methods") + (declared ? " declared" : "");
            lock (_membersLock)
            {
                // The list is built once per key; later calls get the cached list.
                if (_members.TryGetValue(key, out List<JavaMember> members)) return members;
                members = new List<JavaMember>();
                var methodClass = _vm.JMethodClass;
                var constructorClass = _vm.JConstructorClass;
                // Each reflected member is a local reference deleted in the finally once its data
                // is read, so local references do not accumulate across the loop.
                foreach (IntPtr member in constructors ? _vm.JClassClass.GetConstructors(_jniClass, declared) : _vm.JClassClass.GetMethods(_jniClass, declared))
                {
                    try
                    {
                        // Constructors get the name "<init>", are never static and have no return
                        // type; parameter and return classes are mapped to JavaType by
                        // GetClassByName.
                        members.Add(new JavaMember
                        {
                            Name = constructors ? "<init>" : methodClass.GetName(member),
                            Id = _vm.FromReflectedMethod(member),
                            Parameters = (constructors ? constructorClass.GetParameterTypes(member) : methodClass.GetParameterTypes(member)).Select(p => _vm.GetClassByName(p, IntPtr.Zero, null, true)).ToArray(),
                            IsVarArgs = constructors ? constructorClass.IsVarArgs(member) : methodClass.IsVarArgs(member),
                            IsStatic = !constructors && (methodClass.GetModifiers(member) & StaticModifier) != 0,
                            ReturnType = constructors ? null : _vm.GetClassByName(methodClass.GetReturnType(member), IntPtr.Zero, null, true)
                        });
                    }
                    finally { _vm.DeleteLocalRef(member); }
                }
                // Added while the lock is still held, so two threads never add the same key.
                _members.Add(key, members);
                return members;
            }
        }

        JavaField Field(string fieldName, bool declared, bool staticOnly)
        {
            // e.g. "declared count" and "count" are separate cache entries.
            string key = (declared ? "declared " : "") + fieldName;
            JavaField field;
            lock (_membersLock)
            {
                if (!_fields.TryGetValue(key, out field))
                {
                    IntPtr reflected = _vm.JClassClass.GetField(_jniClass, fieldName, declared);
                    try
                    {
                        field = new JavaField
                        {
                            Id = _vm.FromReflectedField(reflected),
                            Type = _vm.GetClassByName(_vm.JFieldClass.GetType(reflected), IntPtr.Zero, null, true),
                            IsStatic = (_vm.JFieldClass.GetModifiers(reflected) & StaticModifier) != 0
                        };
                    }
                    finally { _vm.DeleteLocalRef(reflected); }
                    _fields.Add(key, field);
                }
            }
            // The static check runs after the cache, so a cached instance field still fails a
            // static-only lookup.
            if (staticOnly && !field.IsStatic) throw new InvalidOperationException($"{_name}.{fieldName} is not a static field");
            return field;
        }

        /// <summary>
        /// Picks the overload of <paramref name="name"/> applicable to <paramref name="args"/> as Java does: first by fixed arity without
        /// boxing, then with boxing, then by variable arity; among them the most specific one by <see cref="MethodSpecificityInfo.CompareTo"/>.
        /// Static methods only unless <paramref name="instance"/>; a <see langword="null"/> <paramref name="args"/> is no argument.
        /// </summary>
        JavaMember Resolve(string name, bool instance, bool declared, ref object[] args, out MethodSpecificityInfo info)
        {
            // Normalised here so the caller also sees the empty array through ref args.
            args = args ?? new object[0];
            bool constructor = name == "<init>";
            // The runtime Java type of each argument; a null argument gets NullType, which fits
            // any reference parameter.
            JavaType[] argTypes = args.Select(a => TypeOf(_vm, a)).ToArray();
            // The key includes declared, static and the argument types, so the same name with
            // other argument types resolves separately.
            var key = new MethodComparer((declared ? "declared " : "") + (instance ? "" : "static ") + name, argTypes);
            Tuple<MethodSpecificityInfo, JavaMember> chosen;
            // The cache lock is held only for lookup and store. The search runs outside it, so two
            // threads may resolve the same key, and the later store wins.
            if (_vm.UseCache)
            {
                lock (_membersLock)
                {
                    if (_resolved.TryGetValue(key, out chosen))
                    {
                        info = chosen.Item1;
                        return chosen.Item2;
                    }
                }
            }
            var applicable = new List<Tuple<int, MethodSpecificityInfo, JavaMember>>();
            // Candidates share the name. A constructor lookup or instance call accepts every
            // member; a static call accepts static methods only.
            foreach (JavaMember m in Members(constructor, declared).Where(m => m.Name == name && (constructor || instance || m.IsStatic)))
            {
                JavaType[] parameters = m.Parameters;
                int n = parameters.Length;
                // True where a reference parameter receives a primitive argument, meaning that
                // argument must be boxed; Zip stops at the shorter list.
                bool[] needBoxing = parameters.Zip(argTypes, (p, a) => !(p is PrimitiveType) && a is PrimitiveType).ToArray();
                // Fixed arity: the counts are equal and each argument is assignable to its
                // parameter.
                if (n == argTypes.Length && parameters.Zip(argTypes, (p, a) => p.IsAssignableFrom(a)).All(b => b))
                {
                    // Phase 1 when primitive and reference kinds match position by position, phase
                    // 2 when boxing is needed. For example, foo(int) with an int argument is phase
                    // 1, and foo(Object) with an int is phase 2.
                    bool strict = parameters.Zip(argTypes, (p, a) => (p is PrimitiveType) == (a is PrimitiveType)).All(b => b);
                    applicable.Add(Tuple.Create(strict ? 1 : 2, new MethodSpecificityInfo(m.Id, needBoxing, parameters, m.IsVarArgs, n, null, null, m.IsVarArgs), m));
                }
                else if (m.IsVarArgs && argTypes.Length >= n - 1 && parameters.Take(n - 1).Zip(argTypes, (p, a) => p.IsAssignableFrom(a)).All(b => b))
                {
                    // Variable arity, reached when the first n-1 arguments fit: the remaining ones
                    // must fit the element type of the last array parameter. With n = 2 and four
                    // arguments, three go into the array.
                    JavaType varArgType = ((ArrayType)parameters[n - 1]).MemberType;
                    JavaType[] extra = argTypes.Skip(n - 1).ToArray();
                    if (extra.All(varArgType.IsAssignableFrom))
                        applicable.Add(Tuple.Create(3, new MethodSpecificityInfo(m.Id, needBoxing.Take(n - 1).ToArray(), parameters, true, n, varArgType, extra.Select(a => !(varArgType is PrimitiveType) && a is PrimitiveType).ToArray(), false), m));
                }
            }
            // The message lists the argument type names, with "null" where a type has no name.
            if (applicable.Count == 0)
                throw new MissingMethodException($"No {(constructor ? "constructor" : (instance ? "" : "static ") + "method " + name)} of {_name} matches ({string.Join(", ", argTypes.Select(t => t.Name ?? "null"))})");
            // Only the lowest phase counts: a strict match hides boxing and variable-arity
            // matches.
            int phase = applicable.Min(a => a.Item1);
            var candidates = applicable.Where(a => a.Item1 == phase).ToList();
            // The most specific candidate is one that compares <= 0 with every candidate; when
            // none does, the first candidate is taken.
            chosen = candidates.Select(a => Tuple.Create(a.Item2, a.Item3)).FirstOrDefault(a => candidates.All(b => a.Item1.CompareTo(b.Item2) <= 0))
                ?? Tuple.Create(candidates[0].Item2, candidates[0].Item3);
            // The indexer is used rather than Add, since another thread may have stored the same
            // key meanwhile.
            if (_vm.UseCache) lock (_membersLock) _resolved[key] = chosen;
            info = chosen.Item1;
            return chosen.Item2;
        }

        /// <summary>
        /// The JNI arguments of a call: for a variable arity call the trailing arguments are packed in an array of <see cref="MethodSpecificityInfo.VarArgType"/>
        /// </summary>
        JValue[] ToJValues(MethodSpecificityInfo info, object[] args, List<IntPtr> temps)
        {
            JavaType[] parameters = info.ParameterTypes;
            int n = parameters.Length;
            // A variable-arity match folds the trailing arguments into one object[]. For example,
            // parameters (String, int...) with args ("a", 1, 2) become ("a", [1, 2]), and ToJValue
            // turns the inner array into a Java int[].
            if (info.IsVarArgs && !info.LastMatchFormalType) args = args.Take(n - 1).Concat(new object[] { args.Skip(n - 1).ToArray() }).ToArray();
            // Each parameter takes its argument by index, so args must now have exactly n entries.
            return parameters.Select((p, i) => ToJValue(_vm, args[i], p, temps)).ToArray();
        }

        /// <summary>
        /// Maps a Java exception to its registered C2JBridge.Exceptions type, as every public member of the bridge does
        /// </summary>
        internal static T Checked<T>(Func<T> operation)
        {
            // Only JavaException is converted; other exceptions pass through unchanged.
            try { return operation(); }
            catch (JavaException jex) { throw JCOBridgeExtensions.Convert(jex); }
        }

        internal static void Checked(Action operation) => Checked<object>(() => { operation(); return null; });

        /// <summary>
        /// A value already of TReturn is returned as is; anything else, null included, goes through
        /// the Convert extension.
        /// </summary>
        internal static TReturn ConvertTo<TReturn>(object value) => value is TReturn result ? result : value.Convert<TReturn>();

        /// <summary>
        /// Runs a dynamic operation: a String or boxed result comes back as its .NET value; a failure is stored for LastBindingException and rethrown
        /// </summary>
        internal static bool TryDynamic(IJniWrapper vm, Func<object> operation, out object result)
        {
            try
            {
                result = operation();
                // Only wrappers whose type is String or a boxing class are unwrapped; other
                // objects stay wrappers.
                if (result is IJavaObject javaObject && javaObject.JVMType.IsPrimitiveConvertible) result = javaObject.ToPrimitive();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is stored for later lookup, then rethrown with its stack intact.
                JVMWrapperHelper.StoreException(vm, ex);
                throw;
            }
        }

        /// <summary>
        /// The Java type of a .NET argument: null, a primitive, string, <see cref="IJavaObjectBase"/>, a JNI reference or an array
        /// </summary>
        internal static JavaType TypeOf(IJniWrapper vm, object value)
        {
            switch (value)
            {
                case null: return new NullType();
                // A wrapper with no type counts as null.
                case IJavaObjectBase javaObject: return (JavaType)javaObject.JVMType ?? new NullType();
                // A non-zero raw reference is typed by its runtime class through GetObjectClass.
                case IntPtr ptr: return ptr == IntPtr.Zero ? new NullType() : vm.GetClassByName(vm.GetObjectClass(ptr), IntPtr.Zero, null, true);
                // Any other value is typed by its .NET type.
                default: return TypeOf(vm, value.GetType());
            }
        }

        /// <summary>
        /// The Java type of a .NET type: primitives, string, arrays of them; any other type is java.lang.Object
        /// </summary>
        internal static JavaType TypeOf(IJniWrapper vm, Type type)
            => PrimitiveType.FromDotNetType(vm, type) ?? (type == typeof(string) ? vm.GetClassByName("java/lang/String")
                : type.IsArray ? new ArrayType(TypeOf(vm, type.GetElementType())) : vm.GetClassByName("java/lang/Object"));

        internal static JValue ToJValue(IJniWrapper vm, object value, JavaType type, List<IntPtr> temps)
        {
            // Reference parameters get a JNI reference. Primitives are first converted to the
            // parameter's .NET type, so the JValue carries the right width.
            if (!(type is PrimitiveType primitive)) return ToJObject(vm, value, type, temps);
            object converted = primitive.ToDotNetValue(value);
            switch (converted)
            {
                case bool v: return v;
                case byte v: return v;
                case char v: return v;
                case float v: return v;
                case int v: return v;
                case long v: return v;
                case short v: return v;
                // Of the eight primitive kinds only double is left, and the default case handles
                // it.
                default: return (double)converted;
            }
        }

        /// <summary>
        /// The JNI reference of a .NET value: the pointer of an <see cref="IJavaObjectBase"/> or of a JNI reference, else a new local
        /// reference (a String, a boxed primitive, an array of <paramref name="type"/>) that is added to <paramref name="temps"/>
        /// </summary>
        internal static IntPtr ToJObject(IJniWrapper vm, object value, JavaType type, List<IntPtr> temps)
        {
            IntPtr ptr;
            switch (value)
            {
                case null: return IntPtr.Zero;
                // Existing wrappers and raw references pass through and are not added to temps, so
                // they are never deleted here.
                case IJavaObjectBase javaObject: return javaObject.Pointer;
                case IntPtr reference: return reference;
                case string s: ptr = vm.NewString(s); break;
                // The element type comes from the target array type when it is known, otherwise
                // from the .NET element type; e.g. an int[] sent to an Object parameter becomes a
                // Java int[].
                case Array array: ptr = NewArray(vm, array, (type as ArrayType)?.MemberType ?? TypeOf(vm, array.GetType().GetElementType()), temps); break;
                default:
                    // Any other value must map to a Java primitive and is boxed with valueOf of
                    // its boxing class, e.g. an int 5 becomes a java.lang.Integer.
                    PrimitiveType primitive = PrimitiveType.FromDotNetType(vm, value.GetType()) ?? throw new ArgumentException($"Cannot convert {value.GetType()} to a Java object");
                    ptr = primitive.GetBoxClass().Box(ToJValue(vm, value, primitive, temps), primitive).ToIntPtr();
                    break;
            }
            // Every reference created here is recorded so the caller can delete it after the call.
            temps.Add(ptr);
            return ptr;
        }

        /// <summary>
        /// A new Java array of <paramref name="memberType"/> holding <paramref name="values"/>, as a local reference
        /// </summary>
        internal static IntPtr NewArray(IJniWrapper vm, Array values, JavaType memberType, List<IntPtr> temps)
        {
            var items = values.Cast<object>();
            switch ((memberType as PrimitiveType)?.Kind)
            {
                case PrimitiveType.PrimitiveTypeKind.Boolean: return vm.NewBooleanArray(items.Select(v => (bool)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Byte: return vm.NewByteArray(items.Select(v => (byte)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Char: return vm.NewCharArray(items.Select(v => (char)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Double: return vm.NewDoubleArray(items.Select(v => (double)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Float: return vm.NewFloatArray(items.Select(v => (float)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Int: return vm.NewIntArray(items.Select(v => (int)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Long: return vm.NewLongArray(items.Select(v => (long)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
                case PrimitiveType.PrimitiveTypeKind.Short: return vm.NewShortArray(items.Select(v => (short)((PrimitiveType)memberType).ToDotNetValue(v)).ToArray());
            }
            // Reference elements are converted one by one, and their new local references go into
            // temps too.
            IntPtr[] elements = items.Select(v => ToJObject(vm, v, memberType, temps)).ToArray();
            // For a class member type, its global class reference serves as the element class.
            if (memberType is JavaClass cls) return vm.NewObjectArray(cls._jniClass, elements);
            // Otherwise the element type is itself an array, loaded by its descriptor without
            // initialisation; e.g. int[] gives "[I" and String[] gives "[Ljava.lang.String;".
            IntPtr arrayClass = vm.JClassClass.ForName(Signature(memberType).Replace('/', '.'), false, vm.JClassLoaderClass.GetSystemClassLoader());
            try { return vm.NewObjectArray(arrayClass, elements); }
            finally { vm.DeleteLocalRef(arrayClass); }
        }

        /// <summary>
        /// JNI descriptor of a type: each array level adds '[' and a class becomes L...;, e.g.
        /// String[][] gives [[Ljava/lang/String;.
        /// </summary>
        static string Signature(JavaType type) => type is ArrayType array ? "[" + Signature(array.MemberType) : type is PrimitiveType ? type.JniClassName : "L" + type.JniClassName + ";";

        /// <summary>
        /// A <see cref="JavaArray"/> or <see cref="JavaObject"/> holding its own reference to <paramref name="ptr"/>, <see langword="null"/> for a null reference
        /// </summary>
        internal static IJavaObjectBase ToObject(IJniWrapper vm, IntPtr ptr, bool setGlobal)
        {
            if (ptr == IntPtr.Zero) return null;
            // Typing follows the runtime class, so a reference declared as Object that holds a
            // String is wrapped with the String class.
            JavaType type = vm.GetClassByName(vm.GetObjectClass(ptr), IntPtr.Zero, null, true);
            return type is ArrayType arrayType ? (IJavaObjectBase)new JavaArray(vm, ptr, arrayType, setGlobal) : new JavaObject(vm, ptr, (JavaClass)type, setGlobal);
        }

        /// <summary>
        /// <see cref="ToObject"/> of a local reference returned by JNI, which is deleted
        /// </summary>
        internal static IJavaObjectBase TakeObject(IJniWrapper vm, IntPtr local)
        {
            // The local reference is deleted even when wrapping fails; the wrapper was created
            // with setGlobal and holds its own reference.
            try { return ToObject(vm, local, true); }
            finally { vm.DeleteLocalRef(local); }
        }

        /// <summary>
        /// A field value as <see cref="IJavaObject"/>: a primitive is boxed, an array is wrapped as an object
        /// </summary>
        internal static IJavaObject AsJavaObject(IJniWrapper vm, object value)
        {
            if (value == null || value is IJavaObject) return (IJavaObject)value;
            // Any other wrapper, such as an array, is rewrapped as a JavaObject on the same
            // pointer.
            if (value is IJavaObjectBase array) return new JavaObject(vm, array.Pointer, true);
            // What remains is a primitive from GetFieldValue. Its boxed local reference is the
            // only entry in the throwaway temps list, and TakeObject deletes it.
            return (IJavaObject)TakeObject(vm, ToJObject(vm, value, null, new List<IntPtr>()));
        }
    }
}
