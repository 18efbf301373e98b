/*
 * xUnit tests that build trees with the Expression factory methods of System.Expressions and check
 * each node's NodeType, Type and ToString text, plus the exceptions the factories throw on handles
 * of the wrong kind. Point is a nested sample type with a field, an auto-property, an internal
 * computed property, a static property and two constructors for the member and constructor tests
 * to reflect over. Twice is a static method for the call tests. The tests share no state.
 */
using System;
using System.Expressions;
using Xunit;

namespace Tests.System002
{
    public class ExpressionTests
    {
        /// <summary>
        /// Z is internal and Count static, so the member tests reach Z only with NonPublic binding
        /// flags and use Count's getter as one that Property rejects.
        /// </summary>
        public class Point { public int X; public int Y { get; set; } internal int Z { get { return X; } } public static int Count { get; set; } public Point() { } public Point(int x) { X = x; } }
        /// <summary>
        /// Used as a static call target and, in FactoryErrors, as a handle that is neither a
        /// property getter nor a constructor.
        /// </summary>
        public static int Twice(int v) { return v * 2; }

        [Fact]
        public void BinaryNodesPrintKindAndOperandsAndPickTheirType()
        {
            var e = Expression.Add(Expression.Constant(1), Expression.Multiply(Expression.Constant(2), Expression.Constant(3)));
            Assert.Equal(ExpressionType.Add, e.NodeType);
            // Binary nodes print as Kind(left, right), with inner nodes nested the same way.
            Assert.Equal("Add(1, Multiply(2, 3))", e.ToString());
            var lt = Expression.LT(Expression.Constant(1L), Expression.Constant(5L));
            // A comparison of two longs is expected to have type bool.
            Assert.Equal(typeof(bool), lt.Type);
            Assert.Equal("LT(1, 5)", lt.ToString());
            var idx = Expression.Index(Expression.Constant(new[] { 1, 2 }), Expression.Constant(0));
            // Indexing an int array gives the element type.
            Assert.Equal(typeof(int), idx.Type);
            // Concat prints without a space after the comma, quotes the string and shows the null
            // constant as null.
            Assert.Equal("Concat(\"a\",null)", Expression.Concat(Expression.Constant("a"), Expression.Constant(null)).ToString());
            // An Is node prints only its kind, not its operand or its tested type.
            Assert.Equal("[Is]", Expression.Is(Expression.Constant(1), typeof(int)).ToString());
        }

        [Fact]
        public void UnaryNodesPrintCastsOnlyWhenNarrowing()
        {
            var p = Expression.Parameter(typeof(object), "o");
            // Narrowing from object to string prints the target type's full name and the operand;
            // widening string to object prints only the operand.
            Assert.Equal("Cast(System.String,o)", Expression.Cast(p, typeof(string)).ToString());
            Assert.Equal("s", Expression.Cast(Expression.Parameter(typeof(string), "s"), typeof(object)).ToString());
            var not = Expression.Not(Expression.Constant(3));
            Assert.Equal(ExpressionType.Not, not.NodeType);
            // Not of an int constant is still expected to have type bool.
            Assert.Equal(typeof(bool), not.Type);
            Assert.Equal("Negate(3)", Expression.Negate(Expression.Constant(3)).ToString());
            Assert.Equal(typeof(int), Expression.Len(Expression.Constant(new string[0])).Type);
        }

        [Fact]
        public void MemberAccessByFieldAndPropertyHandle()
        {
            var p = Expression.Parameter(typeof(Point), "p");
            var f = Expression.Field(p, typeof(Point).GetField("X"));
            Assert.Equal(ExpressionType.MemberAccess, f.NodeType);
            Assert.Equal("p.X", f.ToString());
            // Property takes the getter's MethodHandle rather than a PropertyInfo, and the node's
            // type is the getter's return type.
            var y = Expression.Property(p, typeof(Point).GetProperty("Y").GetGetMethod().MethodHandle);
            Assert.Equal("p.Y", y.ToString());
            Assert.Equal(typeof(int), y.Type);
            // GetGetMethod(true) is needed because Z's getter is not public.
            var getZ = typeof(Point).GetProperty("Z", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetGetMethod(true).MethodHandle;
            Assert.Equal("p.Z", Expression.Property(p, getZ).ToString());
            // The overload that also takes the declaring type's handle prints the same text.
            Assert.Equal("p.Z", Expression.Property(p, typeof(Point).TypeHandle, getZ).ToString());
        }

        [Fact]
        public void CallsPrintReceiverOrBareName()
        {
            // A static method takes a null receiver and prints as its bare name with the
            // arguments.
            var call = Expression.Call(typeof(ExpressionTests).GetMethod("Twice"), null, Expression.Constant(4));
            Assert.Equal(ExpressionType.MethodCall, call.NodeType);
            Assert.Equal("Twice(4)", call.ToString());
            // Instance call: the method handle, then the receiver, then the arguments; the
            // receiver prints in front, quoted, with a dot.
            var inst = Expression.Call(typeof(string).GetMethod("Substring", new[] { typeof(int), typeof(int) }).MethodHandle,
                Expression.Constant("abc"), Expression.Constant(0), Expression.Constant(1));
            Assert.Equal("\"abc\".Substring(0, 1)", inst.ToString());
            Assert.Equal(typeof(string), inst.Type);
        }

        [Fact]
        public void NewObjectsAndArrays()
        {
            var n = Expression.New(typeof(Point), Expression.Bind(typeof(Point).GetField("X"), Expression.Constant(7)));
            Assert.Equal(ExpressionType.New, n.NodeType);
            // Nested types print with + between outer and inner name, and member bindings appear
            // in braces.
            Assert.Equal("new Tests.System002.ExpressionTests+Point{X=7}", n.ToString());
            var c = Expression.New(typeof(Point).GetConstructor(new[] { typeof(int) }).MethodHandle, Expression.Constant(1));
            Assert.Equal("new Tests.System002.ExpressionTests+Point(1)", c.ToString());
            var b = Expression.NewArrayBounds(typeof(int), Expression.Constant(2), Expression.Constant(3));
            // Two bound expressions give a rank-2 array type, int[,].
            Assert.Equal(typeof(int[,]), b.Type);
            Assert.Equal("new System.Int32[,](2, 3)", b.ToString());
            var i = Expression.NewArrayInit(typeof(int), Expression.Constant(1), Expression.Constant(2));
            Assert.Equal(ExpressionType.NewArrayInit, i.NodeType);
            // Initialised arrays print without their element type.
            Assert.Equal("new [] {1, 2}", i.ToString());
        }

        [Fact]
        public void LambdaAndInvocation()
        {
            var x = Expression.Parameter(typeof(int), "x");
            var y = Expression.Parameter(typeof(int), "y");
            var f = Expression.Lambda<Func<int, int, int>>(Expression.Add(x, Expression.Multiply(y, Expression.Constant(2))), x, y);
            Assert.Equal(ExpressionType.Lambda, f.NodeType);
            Assert.Equal(typeof(Func<int, int, int>), f.Type);
            Assert.Equal("|x,y| Add(x, Multiply(y, 2))", f.ToString());
            // The cast makes C# pass a one-element array holding null, and that null parameter is
            // expected to print as an empty list.
            Assert.Equal("|| 1", Expression.Lambda<Func<int>>(Expression.Constant(1), (ParameterExpression)null).ToString());
            var inv = Expression.Invoke(f, Expression.Constant(1), Expression.Constant(2));
            Assert.Equal(typeof(int), inv.Type);
            // Invoke prints the lambda, then its arguments, separated by commas without spaces.
            Assert.Equal("Invoke(|x,y| Add(x, Multiply(y, 2)),1,2)", inv.ToString());
        }

        [Fact]
        public void FuncletPrintsItsDelegateType()
        {
            Funclet fun = () => 42;
            var e = Expression.Funclet(fun, typeof(int));
            Assert.Equal(ExpressionType.Funclet, e.NodeType);
            Assert.Equal(typeof(int), e.Type);
            Assert.Equal("fn(System.Expressions.Funclet)", e.ToString());
            // The node's Funclet property gives back the delegate, and calling it returns 42.
            Assert.Equal(42, e.Funclet());
        }

        [Fact]
        public void FactoryErrors()
        {
            var p = Expression.Parameter(typeof(Point), "p");
            // A method that is not a getter fails with this message; a static getter also throws.
            var ex = Assert.Throws<Exception>(() => Expression.Property(p, typeof(ExpressionTests).GetMethod("Twice").MethodHandle));
            Assert.Contains("is not a property get accessor", ex.Message);
            Assert.Throws<Exception>(() => Expression.Property(p, typeof(Point).GetProperty("Count").GetGetMethod().MethodHandle));
            // Handles of the wrong kind, a constructor passed to Call and a method passed to New,
            // must fail with InvalidCastException itself, since Assert.Throws does not accept
            // derived types.
            Assert.Throws<InvalidCastException>(() => Expression.Call(typeof(Point).GetConstructor(Type.EmptyTypes).MethodHandle, null));
            Assert.Throws<InvalidCastException>(() => Expression.New(typeof(ExpressionTests).GetMethod("Twice").MethodHandle, Expression.Constant(1)));
        }
    }
}
