/*
 * Leaf node for a named lambda parameter; it renders as its bare name with no type, so two
 * parameters with the same name print identically.
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class ParameterExpression : Expression {
        private string name;
        internal ParameterExpression(Type type, string name)
            : base(ExpressionType.Parameter, type) {
            this.name = name;
        }

        public string Name {
            get { return this.name; }
        }

        public override void BuildString(StringBuilder sb) {
            sb.Append(name);
        }
    }
}
