/*
 * Node for object construction: a constructor, optional constructor arguments and optional member
 * bindings, typed by the type being built. Null argument or binding arrays become empty lists, so
 * rendering simply omits those parts. It reads the constructor's declaring type to print the type
 * name.
 */
using System;
using System.Text;
using System.Reflection;
using System.Query;
using System.Expressions;

namespace System.Expressions {

    public sealed class NewExpression : Expression {
        private ConstructorInfo constructor;
        private StaticList<Expression> args;
        private StaticList<Binding> bindings;

        internal NewExpression(Type type, ConstructorInfo constructor, Expression[] args, Binding[] bindings) :
            base(ExpressionType.New, type) {
            this.constructor = constructor;
            this.args = new StaticList<Expression>(args);
            this.bindings = new StaticList<Binding>(bindings);
        }

        public ConstructorInfo Constructor {
            get { return this.constructor; }
        }

        public StaticList<Expression> Args {
            get { return this.args; }
        }

        public StaticList<Binding> Bindings {
            get { return this.bindings; }
        }

        public override void BuildString(StringBuilder sb) {
            sb.Append("new ");
            // Type names containing <Projection> are left out, so such a node prints as new {X=1},
            // with only its bindings.
            if (!constructor.DeclaringType.ToString().Contains("<Projection>")) sb.Append(constructor.DeclaringType);
            // Example: a constructor of N.Point with arguments 1 and 2 and binding Z=3 prints new
            // N.Point(1, 2){Z=3}; with neither part, only new N.Point.
            int n = this.Args.Count;
            if (n > 0) {
                sb.Append("(");
                for (int i = 0; i < n; i++) {
                    if (i > 0) sb.Append(", ");
                    this.Args[i].BuildString(sb);
                }
                sb.Append(")");
            }
            n = this.Bindings.Count;
            if (n > 0) {
                sb.Append("{");
                for (int i = 0; i < n; i++) {
                    if (i > 0) sb.Append(", ");
                    sb.Append(this.Bindings[i].Member.Name);
                    sb.Append("=");
                    this.Bindings[i].Expression.BuildString(sb);
                }
                sb.Append("}");
            }
        }
    }

}
