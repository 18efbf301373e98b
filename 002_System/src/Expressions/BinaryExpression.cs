/*
 * Node with two operands, built by the arithmetic, bitwise, logical, comparison, shift, coalesce
 * and index helpers; it renders as its kind followed by both operands, e.g. "LT(x, 5)".
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class BinaryExpression : Expression {
        private Expression left;
        private Expression right;

        /// <summary>
        /// Operands are stored as given; rendering dereferences both.
        /// </summary>
        internal BinaryExpression(ExpressionType nt, Expression left, Expression right, Type type)
            : base(nt, type) {
            this.left = left;
            this.right = right;
        }

        public Expression Left {
            get { return left; }
        }

        public Expression Right {
            get { return right; }
        }

        public override void BuildString(StringBuilder sb) {
            sb.Append(this.NodeType);
            sb.Append("(");
            left.BuildString(sb);
            sb.Append(", ");
            right.BuildString(sb);
            sb.Append(")");
        }

    }
}
