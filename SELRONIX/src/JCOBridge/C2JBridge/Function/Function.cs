using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Function
{
    #region Bi classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/BiConsumer.html">Java BiConsumer</see>
    /// </summary>
    public interface BiConsumer<T, U> : IJVMBridgeBase
    {
        /// <summary>
        /// Bridged Java BiConsumer: consumes two values and returns nothing.
        /// </summary>
        void Accept(T o1, U o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/BiFunction.html">Java BiFunction</see>
    /// </summary>
    public interface BiFunction<T, U, TReturn> : IJVMBridgeBase
    {
        /// <summary>
        /// Bridged Java BiFunction: maps two inputs to one result.
        /// </summary>
        TReturn Apply(T o1, U o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/BiPredicate.html">Java BiPredicate</see>
    /// </summary>
    public interface BiPredicate<T, U> : IJVMBridgeBase
    {
        /// <summary>
        /// Bridged Java BiPredicate: tests two inputs together.
        /// </summary>
        bool Test(T o1, U o2);
    }
    #endregion

    #region BinaryOperator

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/BinaryOperator.html">Java BinaryOperator</see>
    /// </summary>
    public interface BinaryOperator<T> : IJVMBridgeBase
    {
        /// <summary>
        /// Both operands and the result share the same type T.
        /// </summary>
        T Apply(T o1, T o2);
    }
    #endregion

    #region BooleanSupplier

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/BooleanSupplier.html">Java BooleanSupplier</see>
    /// </summary>
    public interface BooleanSupplier : IJVMBridgeBase
    {
        /// <summary>
        /// Supplies a boolean, the primitive form of Java's Supplier.
        /// </summary>
        bool GetAsBoolean();
    }
    #endregion

    #region Consumer

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/Consumer.html">Java Consumer</see>
    /// </summary>
    public interface Consumer<TObject> : IJVMBridgeBase
    {
        /// <summary>
        /// Consumes one value and returns nothing.
        /// </summary>
        void Accept(TObject obj);
    }
    #endregion

    #region Double classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleBinaryOperator.html">Java DoubleBinaryOperator</see>
    /// </summary>
    public interface DoubleBinaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Combines two doubles into one double.
        /// </summary>
        double ApplyAsDouble(double o1, double o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleConsumer.html">Java DoubleConsumer</see>
    /// </summary>
    public interface DoubleConsumer : IJVMBridgeBase
    {
        /// <summary>
        /// Consumes a double and returns nothing.
        /// </summary>
        void Accept(double obj);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleFunction.html">Java DoubleFunction</see>
    /// </summary>
    public interface DoubleFunction<TReturn> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a double to a result of type TReturn.
        /// </summary>
        TReturn Apply(double obj);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoublePredicate.html">Java DoublePredicate</see>
    /// </summary>
    public interface DoublePredicate : IJVMBridgeBase
    {
        /// <summary>
        /// Tests a double value.
        /// </summary>
        bool Test(double obj);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleSupplier.html">Java DoubleSupplier</see>
    /// </summary>
    public interface DoubleSupplier : IJVMBridgeBase
    {
        /// <summary>
        /// Supplies a double with no input.
        /// </summary>
        double GetAsDouble();
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleToIntFunction.html">Java DoubleToIntFunction</see>
    /// </summary>
    public interface DoubleToIntFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a double to an int.
        /// </summary>
        int ApplyAsInt(double o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleToLongFunction.html">Java DoubleToLongFunction</see>
    /// </summary>
    public interface DoubleToLongFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a double to a long.
        /// </summary>
        long ApplyAsLong(double o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/DoubleUnaryOperator.html">Java DoubleUnaryOperator</see>
    /// </summary>
    public interface DoubleUnaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a double to another double.
        /// </summary>
        double ApplyAsDouble(double obj);
    }
    #endregion

    #region Function

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/Function.html">Java Function</see>
    /// </summary>
    public interface Function<TObject, TReturn> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps one input to one result, the general single-argument function.
        /// </summary>
        TReturn Apply(TObject obj);
    }
    #endregion

    #region Int classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/IntBinaryOperator.html">Java IntBinaryOperator</see>
    /// </summary>
    public interface IntBinaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Combines two ints into one int.
        /// </summary>
        int ApplyAsInt(int o1, int o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/IntSupplier.html">Java IntSupplier</see>
    /// </summary>
    public interface IntSupplier : IJVMBridgeBase
    {
        /// <summary>
        /// Supplies an int with no input.
        /// </summary>
        int GetAsInt();
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/IntToDoubleFunction.html">Java IntToDoubleFunction</see>
    /// </summary>
    public interface IntToDoubleFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps an int to a double.
        /// </summary>
        double ApplyAsDouble(int o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/IntToLongFunction.html">Java IntToLongFunction</see>
    /// </summary>
    public interface IntToLongFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps an int to a long.
        /// </summary>
        long ApplyAsLong(int o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/IntUnaryOperator.html">Java IntUnaryOperator</see>
    /// </summary>
    public interface IntUnaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Maps an int to another int.
        /// </summary>
        int ApplyAsInt(int o);
    }
    #endregion

    #region Long classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/LongBinaryOperator.html">Java LongBinaryOperator</see>
    /// </summary>
    public interface LongBinaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Combines two longs into one long.
        /// </summary>
        long ApplyAsLong(long o1, long o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/LongSupplier.html">Java LongSupplier</see>
    /// </summary>
    public interface LongSupplier : IJVMBridgeBase
    {
        /// <summary>
        /// Supplies a long with no input.
        /// </summary>
        long GetAsLong();
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/LongToDoubleFunction.html">Java LongToDoubleFunction</see>
    /// </summary>
    public interface LongToDoubleFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a long to a double.
        /// </summary>
        double ApplyAsDouble(long o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/LongToIntFunction.html">Java LongToIntFunction</see>
    /// </summary>
    public interface LongToIntFunction : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a long to an int.
        /// </summary>
        int ApplyAsInt(long o);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/LongUnaryOperator.html">Java LongUnaryOperator</see>
    /// </summary>
    public interface LongUnaryOperator : IJVMBridgeBase
    {
        /// <summary>
        /// Maps a long to another long.
        /// </summary>
        long ApplyAsLong(long o);
    }
    #endregion

    #region Predicate

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/Predicate.html">Java Predicate</see>
    /// </summary>
    public interface Predicate<TObject> : IJVMBridgeBase
    {
        /// <summary>
        /// Tests one input value.
        /// </summary>
        bool Test(TObject obj);
    }
    #endregion

    #region Supplier

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/Supplier.html">Java Supplier</see>
    /// </summary>
    public interface Supplier<TReturn> : IJVMBridgeBase
    {
        /// <summary>
        /// Supplies a value with no input.
        /// </summary>
        TReturn Get();
    }
    #endregion

    #region ToDouble classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToDoubleBiFunction.html">Java ToDoubleBiFunction</see>
    /// </summary>
    public interface ToDoubleBiFunction<T, U> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps two inputs to a double.
        /// </summary>
        double ApplyAsDouble(T o1, U o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToDoubleFunction.html">Java ToDoubleFunction</see>
    /// </summary>
    public interface ToDoubleFunction<T> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps one input to a double.
        /// </summary>
        double ApplyAsDouble(T o);
    }
    #endregion

    #region ToInt classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToIntBiFunction.html">Java ToIntBiFunction</see>
    /// </summary>
    public interface ToIntBiFunction<T, U> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps two inputs to an int.
        /// </summary>
        int ApplyAsInt(T o1, U o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToIntFunction.html">Java ToIntFunction</see>
    /// </summary>
    public interface ToIntFunction<T> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps one input to an int.
        /// </summary>
        int ApplyAsInt(T o);
    }
    #endregion

    #region ToLong classes

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToLongBiFunction.html">Java ToLongBiFunction</see>
    /// </summary>
    public interface ToLongBiFunction<T, U> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps two inputs to a long.
        /// </summary>
        long ApplyAsLong(T o1, U o2);
    }

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/ToLongFunction.html">Java ToLongFunction</see>
    /// </summary>
    public interface ToLongFunction<T> : IJVMBridgeBase
    {
        /// <summary>
        /// Maps one input to a long.
        /// </summary>
        long ApplyAsLong(T o);
    }
    #endregion

    #region UnaryOperator

    /// <summary>
    /// Implements the generated version of <see href="https://docs.oracle.com/javase/8/docs/api/java/util/function/UnaryOperator.html">Java UnaryOperator</see>
    /// </summary>
    public interface UnaryOperator<TObject> : IJVMBridgeBase
    {
        /// <summary>
        /// Input and result share the same type TObject.
        /// </summary>
        TObject Apply(TObject obj);
    }
    #endregion
}
