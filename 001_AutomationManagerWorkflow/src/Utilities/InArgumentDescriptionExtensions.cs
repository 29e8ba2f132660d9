/*
 * Turns an InArgumentDescription into a Workflow Foundation InArgument<T>. A literal is parsed
 * from its text with the TypeConverter for its actual value type, then wrapped in an ObjectLiteral
 * when storage is object, or otherwise in a Literal<T> of the storage type. A reference becomes a
 * VisualBasicValue<T> of the requested type. The result is null when there is no expression, when
 * a literal cannot be parsed, or when the expression is neither a literal nor a reference.
 */
namespace AutomationManager.Workflow.Utilities
{
    using System;
    using System.Activities;
    using System.Activities.Expressions;
    using System.ComponentModel;
    using System.Linq;

    using Microsoft.VisualBasic.Activities;

    using PolicyExecutor;

    internal static class InArgumentDescriptionExtensions
    {
        private static Activity CreateLiteralExpression(InArgumentDescription argument)
        {
            // For a multityped argument a literal's actual type is string, so the text passes
            // through unchanged into the ObjectLiteral.
            var converter = TypeDescriptor.GetConverter(argument.ActualValueType);

            var expression = argument.Value.Expression;

            if (!converter.IsValidWithCurrentCulture(expression))
            {
                return null;
            }

            var typedValue = converter.ConvertFromString(expression);

            if (argument.StorageType == typeof(object))
            {
                return new ObjectLiteral
                {
                    Value = typedValue
                };
            }

            {
                var expressionType = typeof(Literal<>).MakeGenericType(argument.StorageType);

                return (Activity)Activator.CreateInstance(expressionType, new[] { typedValue });
            }
        }

        private static Activity CreateVbExpression(InArgumentDescription argument, Type returnType)
        {
            var fullExpression = argument.Value.Expression;
            // A dotted reference read as a string is wrapped in CStr, so "Item.Name" becomes
            // "CStr(Item.Name)", while "Count" is left as it is.
            if (fullExpression.Contains(".") && returnType == typeof(string))
                fullExpression = string.Format("CStr({0})", fullExpression);

            var vbExpressionType = typeof(VisualBasicValue<>).MakeGenericType(returnType);

            return (Activity)Activator.CreateInstance(vbExpressionType, new[] { fullExpression });
        }

        public static System.Activities.InArgument ToExpression(this InArgumentDescription argument, Type type = null)
        {
            Activity activity = null;
            // Without an explicit type, the argument is built at its storage type.
            type = type ?? argument.StorageType;
            if (argument.Value.Expression == null)
            {
                return null;
            }

            switch (argument.Value.ExpressionType)
            {
                case InArgumentExpressionType.Literal:
                    // A literal can only be built at its storage type, and any other requested
                    // type throws ArgumentException.
                    if (argument.StorageType != type)
                    {
                        throw new ArgumentException("For literal values expression type should be the same as the internal storage type.");
                    }
                    activity = CreateLiteralExpression(argument);
                    break;
                case InArgumentExpressionType.Reference:
                    activity = CreateVbExpression(argument, type);
                    break;
            }

            if (activity == null)
            {
                return null;
            }

            // For example, type int gives new InArgument<int>(activity).
            var inArgumentType = typeof(System.Activities.InArgument<>).MakeGenericType(type);
            var inArgument = Activator.CreateInstance(inArgumentType, activity);

            return inArgument as System.Activities.InArgument;
        }
    }
}
