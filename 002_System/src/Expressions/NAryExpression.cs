/*
 * Holds two list-based nodes. NAryExpression is a node over any number of operands.
 * NewArrayExpression creates an array from either the size of each dimension or the element
 * initializers. Both copy the given array into a read-only list, with null becoming empty, and the
 * node kind chosen by the factory decides how they render.
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class NAryExpression : Expression {
        private StaticList<Expression> expressions;
        
        internal NAryExpression(ExpressionType eType, Type type, Expression[] expressions)
            : base(eType, type) {
            this.expressions = new StaticList<Expression>(expressions);
        }

        public StaticList<Expression> Expressions {
            get { return this.expressions; }
        }
        
        public override void BuildString(StringBuilder sb) {
            // Only the Concat kind appends text, and Concat is the kind Expression.Concat gives
            // this class; parts are separated by commas without spaces, e.g. Concat("a",x).
            if (this.NodeType == ExpressionType.Concat) {
                sb.Append("Concat(");
                for (int i = 0, n = this.expressions.Count; i < n; i++) {
                    if (i > 0) sb.Append(",");
                    this.expressions[i].BuildString(sb);
                }
                sb.Append(")");
            }

        }
    }

    public sealed class NewArrayExpression : Expression {
        private StaticList<Expression> expressions;

        internal NewArrayExpression(ExpressionType eType, Type type, Expression[] expressions)
            : base(eType, type) {
            this.expressions = new StaticList<Expression>(expressions);
        }

        public StaticList<Expression> Expressions {
            get { return this.expressions; }
        }

        public override void BuildString(StringBuilder sb) {
            switch (this.NodeType) {
                // The bounds form prints the full array type and then the sizes, e.g. new
                // System.Int32[,](2, 3).
                case ExpressionType.NewArrayBounds:
                    sb.Append("new ");
                    sb.Append(this.Type.ToString());
                    sb.Append("(");
                    for (int i = 0, n = this.expressions.Count; i < n; i++) {
                        if (i > 0) sb.Append(", ");
                        this.expressions[i].BuildString(sb);
                    }
                    sb.Append(")");
                    break;
                // The initializer form omits the element type and lists the elements, e.g. new []
                // {1, 2}.
                case ExpressionType.NewArrayInit:
                    sb.Append("new ");
                    sb.Append("[] {");
                    for (int i = 0, n = this.expressions.Count; i < n; i++) {
                        if (i > 0) sb.Append(", ");
                        this.expressions[i].BuildString(sb);
                    }
                    sb.Append("}");
                    break;
             }
        }
    }
}
