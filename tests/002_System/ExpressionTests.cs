using System;
using System.Expressions;
using Xunit;

namespace Tests.System002
{
    public class ExpressionTests
    {
        [Fact]
        public void Binary()
        {
            var e = Expression.Add(Expression.Constant(1), Expression.Constant(2));
            Assert.Equal(ExpressionType.Add, e.NodeType);
            Assert.Equal("Add(1, 2)", e.ToString());
        }
    }
}
