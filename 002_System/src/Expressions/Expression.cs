/*
 * Defines the abstract base node that every expression node derives from, plus static factory
 * helpers that build the concrete nodes. Each node keeps a node kind and a result type, both fixed
 * at construction. The helpers choose the result type per operator: the left operand's type for
 * arithmetic, bitwise, shift and coalesce helpers, bool for comparisons, and reflection data for
 * members, calls, constructors and arrays. Overloads taking runtime handles turn them into
 * reflection objects and forward to the overload that takes the resolved Type, FieldInfo,
 * MethodInfo or ConstructorInfo. ToString renders a whole tree by passing one StringBuilder down
 * through each node's BuildString.
 */
using System;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;

namespace System.Expressions {

    public abstract class Expression {
        private ExpressionType nodeType;
        private Type type;

        /// <summary>
        /// Neither argument is checked, so a null type is stored as given; only subclasses can call
        /// this because the class is abstract.
        /// </summary>
        public Expression(ExpressionType nodeType, Type type) {
            this.nodeType = nodeType;
            this.type = type;
        }

        public ExpressionType NodeType {
            get { return this.nodeType; }
        }

        public Type Type {
            get { return this.type; }
        }

        /// <summary>
        /// One builder is shared by the whole recursive walk, so nested nodes append in place; for
        /// example Add over constants 1 and 2 yields "Add(1, 2)".
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            BuildString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Fallback for subclasses that do not override it, such as TernaryExpression and
        /// TypeBinaryExpression, which print only their kind in brackets, e.g. "[Is]".
        /// </summary>
        public virtual void BuildString(StringBuilder sb) {
            sb.Append("[");
            sb.Append(nodeType.ToString());
            sb.Append("]");
        }

        // Helpers
        public static Expression Add(Expression left, Expression right) {
            // Reads left.Type, so left must be non-null; the right operand's type plays no part in
            // the result type.
            return new BinaryExpression(ExpressionType.Add, left, right, left.Type);
        }

        public static BinaryExpression And(Expression left, Expression right) {
            // The result type comes from the left operand here, while Or below always produces
            // bool.
            return new BinaryExpression(ExpressionType.And, left, right, left.Type);
        }

        public static UnaryExpression As(Expression expr, Type type) {
            // As and Cast build the same kind of UnaryExpression whose Type is the target type;
            // only the node kind differs, and that changes how it renders.
            return new UnaryExpression(ExpressionType.As, expr, type);
        }

        public static UnaryExpression As(Expression expr, RuntimeTypeHandle typeHandle) {
            // Handle overloads like this one resolve the handle through reflection and delegate,
            // so both forms build identical nodes.
            return As(expr, Type.GetTypeFromHandle(typeHandle));
        }

        public static Binding Bind(MemberInfo member, Expression expr) {
            // A binding pairs a member with the expression assigned to it; NewExpression renders
            // it as Name=value.
            return new Binding(member, expr);
        }

        public static Binding Bind(RuntimeFieldHandle field, Expression expr) {
            return Bind(System.Reflection.FieldInfo.GetFieldFromHandle(field), expr);
        }

        /// <summary>
        /// Maps a get accessor's method handle back to its PropertyInfo by comparing the getter of
        /// each readable instance property on the declaring type with the resolved method. If none
        /// matches, for example for an ordinary method or a static property's getter, it throws.
        /// </summary>
        static PropertyInfo GetProperty(RuntimeMethodHandle property) {
            // The cast requires the handle to name a method; a constructor handle raises
            // InvalidCastException.
            MethodInfo mi = (MethodInfo)System.Reflection.MethodInfo.GetMethodFromHandle(property);
            Type declaringType = mi.DeclaringType;
            // a property could be non public so we have to search all.
            PropertyInfo[] properties = declaringType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo candidate in properties) {
                if (candidate.CanRead && candidate.GetGetMethod(true) == mi) {
                    return candidate;
                }
            }
            throw new Exception("The method '" + mi.DeclaringType + "." + mi.Name + "' is not a property get accessor");
        }

        /// <summary>
        /// Resolves the property through its getter first, then looks up a property of the same
        /// name on the given type, so the returned PropertyInfo is reflected from that type, for
        /// example a derived type inheriting the property.
        /// </summary>
        static PropertyInfo GetProperty(Type type, RuntimeMethodHandle property) {
            PropertyInfo pi = GetProperty(property);
            return type.GetProperty(pi.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static Binding Bind(RuntimeMethodHandle property, Expression expr) {
            return Bind(GetProperty(property), expr);
        }

        public static Binding Bind(RuntimeTypeHandle type, RuntimeMethodHandle property, Expression expr) {
            // Used when the member should be seen through a specific type rather than the type
            // that declares the getter.
            return Bind(GetProperty(Type.GetTypeFromHandle(type), property), expr);
        }

        public static BinaryExpression BitAnd(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.BitwiseAnd, left, right, left.Type);
        }

        public static UnaryExpression BitNot(Expression expr) {
            // BitNot and Negate keep the operand's type as the result type.
            return new UnaryExpression(ExpressionType.BitwiseNot, expr, expr.Type);
        }

        public static BinaryExpression BitOr(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.BitwiseOr, left, right, left.Type);
        }

        public static BinaryExpression BitXor(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.BitwiseXor, left, right, left.Type);
        }

        /// <summary>
        /// obj is the receiver and may be null for a static method, in which case rendering shows
        /// just the method name; the node's type is the method's return type.
        /// </summary>
        public static MethodCallExpression Call(System.Reflection.MethodInfo method, Expression obj, params Expression[] parameters) {
            return new MethodCallExpression(method, obj, parameters);
        }

        public static MethodCallExpression Call(RuntimeMethodHandle methodHandle, Expression obj, params Expression[] parameters) {
            // As with GetProperty, a handle that names a constructor fails the MethodInfo cast.
            return Call((MethodInfo)System.Reflection.MethodInfo.GetMethodFromHandle(methodHandle), obj, parameters);
        }

        public static UnaryExpression Cast(Expression expr, Type type) {
            return new UnaryExpression(ExpressionType.Cast, expr, type);
        }

        public static UnaryExpression Cast(Expression expr, RuntimeTypeHandle typeHandle) {
            return Cast(expr, Type.GetTypeFromHandle(typeHandle));
        }

        public static BinaryExpression Coalesce(Expression left, Expression right) {
            // Coalesce takes its type from the left operand, not from the right fallback value.
            return new BinaryExpression(ExpressionType.Coalesce, left, right, left.Type);
        }

        public static NAryExpression Concat(params Expression[] expressions) {
            // Always typed string whatever the operand types; the array is copied into the node's
            // list.
            return new NAryExpression(ExpressionType.Concat, typeof(string), expressions);
        }

        public static ConstantExpression Constant(object value) {
            // A null value has no runtime type to read, so it is typed object; otherwise the
            // runtime type is used, e.g. 5 gives System.Int32.
            Type t = value != null ? value.GetType() : typeof(object);
            return new ConstantExpression(value, t);
        }

        public static BinaryExpression Divide(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.Divide, left, right, left.Type);
        }

        public static BinaryExpression EQ(Expression left, Expression right) {
            // EQ, NE, LT, LE, GT and GE all produce bool-typed nodes regardless of operand types.
            return new BinaryExpression(ExpressionType.EQ, left, right, typeof(bool));
        }

        public static MemberExpression Field(Expression expr, FieldInfo field) {
            // expr is the instance the field is read from; the node's type is the field's declared
            // type.
            return new MemberExpression(expr, field, field.FieldType);
        }

        public static MemberExpression Field(Expression expr, RuntimeFieldHandle field) {
            return Field(expr, FieldInfo.GetFieldFromHandle(field));
        }

        public static FuncletExpression Funclet(Funclet fun, Type type) {
            // The result type is whatever the caller passes; nothing is derived from the funclet.
            return new FuncletExpression(fun, type);
        }

        public static FuncletExpression Funclet(Funclet fun, RuntimeTypeHandle typeHandle) {
            return Funclet(fun, Type.GetTypeFromHandle(typeHandle));
        }

        public static BinaryExpression GE(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.GE, left, right, typeof(bool));
        }

        public static BinaryExpression GT(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.GT, left, right, typeof(bool));
        }

        public static BinaryExpression Index(Expression array, Expression index) {
            // The result type is the array's element type, e.g. int[] gives int; for an operand
            // that is not an array, GetElementType returns null and the node has no type.
            return new BinaryExpression(ExpressionType.Index, array, index, array.Type.GetElementType());
        }

        public static InvocationExpression Invoke(LambdaExpression lambda, params Expression[] args) {
            // The invocation's type is read from lambda.Body, so the lambda and its body must be
            // non-null here.
            return new InvocationExpression(lambda, args);
        }

        public static TypeBinaryExpression Is(Expression expr, Type type) {
            // The tested type is stored as the type operand, and the node itself is typed bool.
            return new TypeBinaryExpression(ExpressionType.Is, expr, type, typeof(bool));
        }

        public static TypeBinaryExpression Is(Expression expr, RuntimeTypeHandle typeHandle) {
            return Is(expr, Type.GetTypeFromHandle(typeHandle));
        }

        public static Expression<T> Lambda<T>(Expression body, params ParameterExpression[] parameters) {
            // The node's Type becomes typeof(T), not the body's type.
            return new Expression<T>(body, parameters);
        }

        public static Expression<T> Lambda<T>(Expression body, ParameterExpression parameter) {
            // A null parameter yields an empty parameter list rather than a list that holds null.
            return new Expression<T>(body, parameter);
        }

        public static LambdaExpression Lambda(Type delegateType, Expression body, params ParameterExpression[] ps) {
            // The non-generic form stores delegateType directly as the node's Type.
            return new LambdaExpression(body, delegateType, ps);
        }

        public static BinaryExpression LE(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.LE, left, right, typeof(bool));
        }

        public static UnaryExpression Len(Expression array) {
            // Typed int regardless of the array's element type.
            return new UnaryExpression(ExpressionType.Len, array, typeof(int));
        }

        public static BinaryExpression LShift(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.LShift, left, right, left.Type);
        }

        public static BinaryExpression LT(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.LT, left, right, typeof(bool));
        }

        public static BinaryExpression Modulo(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.Modulo, left, right, left.Type);
        }

        public static BinaryExpression Multiply(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.Multiply, left, right, left.Type);
        }

        public static UnaryExpression Negate(Expression expr) {
            return new UnaryExpression(ExpressionType.Negate, expr, expr.Type);
        }

        public static BinaryExpression NE(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.NE, left, right, typeof(bool));
        }

        public static NewExpression New(Type type, params Binding[] bindings) {
            // Uses the type's public parameterless constructor and no arguments; the null argument
            // array becomes an empty list inside NewExpression.
            return new NewExpression(type, type.GetConstructor(Type.EmptyTypes), null, bindings);
        }

        public static NewExpression New(RuntimeTypeHandle handle, params Binding[] bindings) {
            return New(Type.GetTypeFromHandle(handle), bindings);
        }


        public static NewExpression New(System.Reflection.ConstructorInfo cons, Expression[] args, Binding[] bindings) {
            // The node's type is the constructor's declaring type.
            return new NewExpression(cons.DeclaringType, cons, args, bindings);
        }

        public static NewExpression New(RuntimeMethodHandle methodHandle, Expression[] args, Binding[] bindings) {
            // The handle must name a constructor, or the ConstructorInfo cast throws.
            return New((ConstructorInfo)System.Reflection.ConstructorInfo.GetMethodFromHandle(methodHandle), args, bindings);
        }


        public static NewExpression New(RuntimeMethodHandle methodHandle, params Expression[] args) {
            // Passes no bindings; NewExpression turns the null into an empty list, so rendering
            // shows no braces.
            return New(methodHandle, args, (Binding[])null);
        }

        public static NewExpression New(RuntimeMethodHandle methodHandle, params Binding[] bindings) {
            // Passes no arguments, so rendering shows no parenthesised argument list.
            return New(methodHandle, null, bindings);
        }

        public static NewArrayExpression NewArrayBounds(Type type, params Expression[] bounds) {
            // The array rank equals the number of bounds, e.g. int with two bounds gives
            // System.Int32[,].
            return new NewArrayExpression(ExpressionType.NewArrayBounds, type.MakeArrayType(bounds.Length), bounds);
        }

        public static NewArrayExpression NewArrayBounds(RuntimeTypeHandle typeHandle, params Expression[] bounds) {
            return NewArrayBounds(Type.GetTypeFromHandle(typeHandle), bounds);
        }

        public static NewArrayExpression NewArrayInit(Type type, params Expression[] initializers) {
            // Always a one-dimensional array type, e.g. int gives int[], with the initializers as
            // its elements.
            return new NewArrayExpression(ExpressionType.NewArrayInit, type.MakeArrayType(), initializers);
        }

        public static NewArrayExpression NewArrayInit(RuntimeTypeHandle typeHandle, params Expression[] initializers) {
            return NewArrayInit(Type.GetTypeFromHandle(typeHandle), initializers);
        }

        public static UnaryExpression Not(Expression expr) {
            // Not is typed bool regardless of the operand's type.
            return new UnaryExpression(ExpressionType.Not, expr, typeof(bool));
        }

        public static BinaryExpression Or(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.Or, left, right, typeof(bool));
        }

        public static ParameterExpression Parameter(Type type, string name) {
            // The name is kept verbatim and is all that prints for this node.
            return new ParameterExpression(type, name);
        }

        public static ParameterExpression Parameter(RuntimeTypeHandle typeHandle, string name) {
            return new ParameterExpression(Type.GetTypeFromHandle(typeHandle), name);
        }


        public static MemberExpression Property(Expression expr, PropertyInfo property) {
            // The node's type is the property's declared type.
            return new MemberExpression(expr, property, property.PropertyType);
        }

        public static MemberExpression Property(Expression expr, RuntimeMethodHandle property) {
            // Throws through GetProperty when the handle is not a property get accessor.
            return Property(expr, GetProperty(property));
        }

        public static MemberExpression Property(Expression expr, RuntimeTypeHandle type, RuntimeMethodHandle property) {
            return Property(expr, GetProperty(Type.GetTypeFromHandle(type), property));
        }

        public static BinaryExpression RShift(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.RShift, left, right, left.Type);
        }

        public static BinaryExpression Subtract(Expression left, Expression right) {
            return new BinaryExpression(ExpressionType.Subtract, left, right, left.Type);
        }

    }
}
