/*
 * Node for a method call with an optional receiver and an argument list, typed by the method's
 * return type. Rendering treats methods marked with ExtensionAttribute specially, printing the
 * first argument as the receiver so the call reads like an instance call. The argument array is
 * copied into a read-only list.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Expressions {

    public sealed class MethodCallExpression : Expression {
        private MethodInfo method;
        private Expression obj;
        private StaticList<Expression> parameters;

        internal MethodCallExpression(System.Reflection.MethodInfo method, Expression obj, Expression[] parameters)
            : base(ExpressionType.MethodCall, method.ReturnType) {
            this.obj = obj;
            this.method = method;
            this.parameters = new StaticList<Expression>(parameters);
        }

        /// <summary>
        /// The handle must name a method; a constructor handle fails the MethodInfo cast.
        /// </summary>
        internal MethodCallExpression(RuntimeMethodHandle handle, Expression obj, params Expression[] parameters)
            : this((MethodInfo)MethodInfo.GetMethodFromHandle(handle), obj, parameters) {
        }

        public MethodInfo Method {
            get { return this.method; }
        }

        public Expression Object {
            get { return this.obj; }
        }

        public StaticList<Expression> Parameters {
            get { return this.parameters; }
        }

        public override void BuildString(StringBuilder sb) {
            Expression obj = this.obj;
            int n, i = 0;
            // For an extension method, the first argument takes the receiver's place and printing
            // starts at index 1, so Where(src, pred) prints as src.Where(pred); the stored Object
            // and Parameters stay unchanged.
            if (Attribute.GetCustomAttribute(method, typeof(ExtensionAttribute))!=null) {
                i = 1; // skip this parameter because it is an extension method!
                obj = this.Parameters[0];
            }
            // A null receiver, as for a static call, prints just the method name.
            if (obj != null) {
                obj.BuildString(sb);
                sb.Append(".");
            }
            sb.Append(method.Name);
            sb.Append("(");
            // start marks the first printed argument, so separators go only between printed
            // arguments.
            int start = i;
            for (n = this.Parameters.Count; i < n; i++) {
                if (i > start) sb.Append(", ");
                this.Parameters[i].BuildString(sb);
            }
            sb.Append(")");
        }

    }
}
