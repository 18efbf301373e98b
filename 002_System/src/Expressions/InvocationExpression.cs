/*
 * Node applying a lambda to argument expressions; its type is the lambda body's type and the
 * arguments are copied into a read-only list.
 */
using System;
using System.Text;

namespace System.Expressions {

    public class InvocationExpression : Expression {
        private StaticList<Expression> args;
        private LambdaExpression lambda;

        internal InvocationExpression(LambdaExpression lambda, Expression[] args) : base(ExpressionType.Invoke, lambda.Body.Type) {
            this.lambda = lambda;
            this.args = new StaticList<Expression>(args);
        }

        public LambdaExpression Expression {
            get { return this.lambda; }
        }

        public StaticList<Expression> Args {
            get { return this.args; }
        }

        /// <summary>
        /// Prints commas with no spaces, e.g. a lambda over x returning x, applied to 5, gives
        /// Invoke(|x| x,5).
        /// </summary>
        public override void BuildString(StringBuilder sb) {
            sb.Append("Invoke(");
            lambda.BuildString(sb);
            for (int i = 0, n = this.Args.Count; i < n; i++) {
                sb.Append(",");
                args[i].BuildString(sb);
            }
            sb.Append(")");
        }

    }
}
