/*
 * Lambda node with a parameter list and a body, typed as the delegate type rather than the body's
 * type; Expression<T> fixes that delegate type to T. Invocation nodes read the body's type to type
 * their own result. Parameters are copied into a read-only list in both constructors.
 */
using System;
using System.Text;

namespace System.Expressions {

    public class LambdaExpression : Expression {
        private StaticList<ParameterExpression> parameters;
        private Expression body;

        internal LambdaExpression(Expression body, Type delegateType, ParameterExpression[] parameters)
            : base(ExpressionType.Lambda, delegateType) {
            this.body = body;
            this.parameters = new StaticList<ParameterExpression>(parameters);
        }

        /// <summary>
        /// Single-parameter form; a null parameter gives an empty list, not one holding null.
        /// </summary>
        internal LambdaExpression(Expression body, Type delegateType, ParameterExpression parameter)
            : base(ExpressionType.Lambda, delegateType) {
            this.body = body;
            this.parameters = new StaticList<ParameterExpression>(parameter);
        }
    
        public Expression Body {
            get { return this.body; }
        }

        public StaticList<ParameterExpression> Parameters {
            get { return this.parameters; }
        }

        /// <summary>
        /// Parameters print between bars, separated by commas without spaces, then the body, e.g.
        /// parameters x and y with body Add(x, y) give |x,y| Add(x, y); no parameters give ||
        /// followed by the body.
        /// </summary>
        public override void BuildString(StringBuilder sb) {
            sb.Append("|");
            int i = 0, n = this.Parameters.Count;
            while (i < n) {
                if (i > 0) sb.Append(",");
                this.Parameters[i].BuildString(sb);
                i++;
            }
            sb.Append("| ");
            body.BuildString(sb);
        }
    }

    /// <summary>
    /// Adds only constructors; its Type is typeof(T), and Expression.Lambda&lt;T&gt; creates it.
    /// </summary>
    public class Expression<T> : LambdaExpression {
        internal Expression(Expression body, ParameterExpression[] parameters)
            : base(body, typeof(T), parameters) {
        }

        internal Expression(Expression body, ParameterExpression parameter)
            : base(body, typeof(T), parameter) {
        }
    }
}
