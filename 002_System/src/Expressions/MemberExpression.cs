/*
 * Node for reading a field or property from an instance expression, typed by the member's declared
 * type; it renders as the instance text, a dot and the member name, e.g. p.Name.
 */
using System;
using System.Text;
using System.Reflection;

namespace System.Expressions {

    public class MemberExpression : Expression {
        private Expression expr;
        private MemberInfo member;

        internal MemberExpression(Expression expr, MemberInfo member, Type type) : base(ExpressionType.MemberAccess, type) {
            this.expr = expr;
            this.member = member;
        }

        public Expression Expression {
            get { return this.expr; }
        }

        public MemberInfo Member {
            get { return this.member; }
        }

        public override void BuildString(StringBuilder sb) {
            expr.BuildString(sb);
            sb.Append(".");
            sb.Append(member.Name);
        }
    }
}
