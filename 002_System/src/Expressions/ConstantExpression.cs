/*
 * Leaf node holding a literal value, typed by the factory from the value's runtime type, or object
 * for null.
 */
using System;
using System.Text;

namespace System.Expressions {

    public sealed class ConstantExpression : Expression {
        private object value;

        internal ConstantExpression(object value, Type type)
            : base(ExpressionType.Constant, type) {
            this.value = value;
        }

        public object Value {
            get { return this.value; }
        }

        /// <summary>
        /// Strings are quoted without escaping, null prints null, and a value whose ToString equals
        /// its type name (the default object.ToString) is wrapped as value(TypeName); anything else
        /// prints its ToString, e.g. 5 prints 5.
        /// </summary>
        public override void BuildString(StringBuilder sb) {
            if (value != null) {
                if (value is string) {
                    sb.Append("\"");
                    sb.Append(value);
                    sb.Append("\"");
                }
                else if (value.ToString() == value.GetType().ToString()) {
                    sb.Append("value(");
                    sb.Append(value);
                    sb.Append(")");
                }
                else {
                    sb.Append(value);
                }
            }
            else {
                sb.Append("null");
            }
        }

    }
}
