using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// <see cref="JavaType"/> that represents an array.
    /// </summary>
    internal class ArrayType : JavaType
    {
        private readonly JavaType _memberType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayType"/> class.
        /// </summary>
        /// <param name="memberType">The member type of this array type.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="memberType"/> is <see langword="null"/>.</exception>
        public ArrayType(JavaType memberType)
        {
            if (memberType == null)
            {
                throw new ArgumentNullException(nameof(memberType));
            }

            _memberType = memberType;
        }

        /// <summary>
        /// Gets whether or not this type is an array.  This is constant
        /// and depends on the concrete subclass.
        /// </summary>
        /// <value><see langword="true"/> if this <see cref="IJavaType"/> represents a Java array, <see langword="false"/> otherwise.</value>
        public override bool IsArray { get => true; }

        /// <summary>
        /// Gets the member <see cref="JavaType"/> stored in this array.
        /// </summary>
        /// <value>A <see cref="JavaType"/> instance representing the member of this array.</value>
        public JavaType MemberType { get => _memberType; }

        /// <inheritdoc/>
        public override string Name => JniClassName;

        /// <inheritdoc/>
        public override string JniClassName => @"[" + _memberType.JniClassName;

        /// <inheritdoc/>
        public override IJavaType SuperClass => null;

        /// <inheritdoc/>
        public override bool IsAssignableFrom(JavaType other)
        {
            // A null reference can be stored in any array variable.
            if (other is NullType)
            {
                return true;
            }

            ArrayType arrayOther = other as ArrayType;
            if (arrayOther == null)
            {
                return false;
            }

            // Member types must be assignable in one direction; for primitive or array members the
            // reverse must hold as well, so int[] accepts only int[] while Object[] accepts
            // String[].
            return _memberType.IsAssignableFrom(arrayOther._memberType) && ((_memberType is JavaClass) || (arrayOther._memberType.IsAssignableFrom(_memberType)));
        }
    }
}
