/*
 * Node with three operands whose kind and type come from the caller; without a BuildString
 * override it renders only as its kind in brackets.
 */
using System;

namespace System.Expressions {

    public sealed class TernaryExpression : Expression {
        private Expression expr1;
        private Expression expr2;
        private Expression expr3;

        internal TernaryExpression(ExpressionType nt, Expression expr1, Expression expr2, Expression expr3, Type type)
            : base(nt, type) {
            this.expr1 = expr1;
            this.expr2 = expr2;
            this.expr3 = expr3;
        }

        public Expression Expr1 {
            get { return this.expr1; }
        }

        public Expression Expr2 {
            get { return this.expr2; }
        }

        public Expression Expr3 {
            get { return this.expr3; }
        }
    }
}
