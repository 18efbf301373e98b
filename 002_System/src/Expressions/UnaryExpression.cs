/*
 * Node with one operand, built for cast, as, negation, bitwise and logical not, and array length;
 * it renders as Kind(operand), e.g. Negate(x), except for casts.
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class UnaryExpression : Expression {
        private Expression operand;

        internal UnaryExpression(ExpressionType nt, Expression operand, Type type)
            : base(nt, type) {
            this.operand = operand;
        }

        public Expression Operand {
            get { return this.operand; }
        }

        public override void BuildString(StringBuilder sb) {
            switch (this.NodeType) {
                case ExpressionType.Cast:
                    // A cast prints in full only when the operand's type is assignable from the
                    // target type: object to string prints Cast(System.String,x), while string to
                    // object prints just x.
                    if (this.Operand.Type.IsAssignableFrom(this.Type)) {
                        sb.Append(this.NodeType);
                        sb.Append("(");
                        sb.Append(this.Type);
                        sb.Append(",");
                        this.Operand.BuildString(sb);
                        sb.Append(")");
                    }
                    else {
                        this.Operand.BuildString(sb);
                    }
                    break;
                default:
                    sb.Append(this.NodeType);
                    sb.Append("(");
                    this.operand.BuildString(sb);
                    sb.Append(")");
                    break;
            }
        }

    }
}
