/*
 * Leaf node wrapping a Funclet with a caller-given result type; it renders as fn( followed by the
 * wrapped object's runtime type, not anything it computes.
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class FuncletExpression : Expression {
        private Funclet fun;

        internal FuncletExpression(Funclet fun, Type type)
            : base(ExpressionType.Funclet, type) {
            this.fun = fun;
        }

        public Funclet Funclet {
            get { return this.fun; }
        }

        public override void BuildString(StringBuilder sb) {
            sb.Append("fn(");
            sb.Append(fun.GetType());
            sb.Append(")");
        }

    }
}
