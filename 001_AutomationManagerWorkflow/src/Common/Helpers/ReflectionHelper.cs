using System;
using System.Linq.Expressions;

namespace AutomationManager.Common.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Reads a public property by name from the object's runtime type. A missing property
        /// gives default(T), for example the Value of an expression that is not a literal.
        /// </summary>
        public static T GetPropertyValue<T>(object obj, string propertyName)
        {
            var property = obj.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return default(T);
            }

            return (T)property.GetValue(obj, null);
        }

        /// <summary>
        /// Gives the name of the property in a lambda such as x => x.Name. A value-typed property
        /// comes wrapped in a boxing Convert, which is unwrapped first.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            if (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression is not a property access.", "propertyExpression");
            }

            return member.Member.Name;
        }
    }
}
