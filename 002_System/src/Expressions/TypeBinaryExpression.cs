/*
 * Node testing an expression against a type operand, built by Expression.Is with a bool result; it
 * keeps the tested type apart from its own type and renders as [Is].
 */
using System;

namespace System.Expressions {
    public sealed class TypeBinaryExpression : Expression {
        private Expression expression;
        private Type typeop;

        internal TypeBinaryExpression(ExpressionType nt, Expression expression, Type typeop, Type resultType)
            : base(nt, resultType) {
            this.expression = expression;
            this.typeop = typeop;
        }

        public Expression Expression {
            get { return this.expression; }
        }

        public Type TypeOperand {
            get { return this.typeop; }
        }
    }

}
