/*
 * Converts workflow argument expressions into the library's textual form. Visual Basic values
 * become references holding their expression text, literals become literal text, and any other
 * expression yields null.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using Microsoft.VisualBasic.Activities;
using AutomationManager.Workflow.Utilities;
using PolicyExecutor;


namespace AutomationManager.Workflow
{
	public static class ArgumentExtensions
	{
		/// <summary>
		/// Returns null for a missing argument or expression. A Literal&lt;T&gt; holding null keeps
		/// a null expression rather than an empty string, while ObjectLiteral values are converted
		/// with ToString.
		/// </summary>
		public static InArgumentValue GetValueDescription(this InArgument arg)
		{
			if (arg == null || arg.Expression == null)
			{
				return null;
			}

			Type exprType = arg.Expression.GetType();

			if (exprType.IsGenericType && exprType.GetGenericTypeDefinition() == typeof(VisualBasicValue<>))
			{
				string expression = exprType.GetPropertyValue<string>(arg.Expression, "ExpressionText");
				return new InArgumentValue(InArgumentExpressionType.Reference, expression);
			}

			if (exprType.IsGenericType && exprType.GetGenericTypeDefinition() == typeof(Literal<>))
			{
				object expressionValue = arg.Expression.GetType().GetProperty("Value").GetValue(arg.Expression, null);
				if (expressionValue == null)
				{
					return new InArgumentValue(InArgumentExpressionType.Literal, null);
				}
				return new InArgumentValue(InArgumentExpressionType.Literal, expressionValue.ToString());
			}

			if (exprType == typeof(ObjectLiteral))
			{
				return new InArgumentValue(InArgumentExpressionType.Literal, ((ObjectLiteral) arg.Expression).Value.ToString());
			}

			return null;
		}

		/// <summary>
		/// expressionType must be an open generic definition such as
		/// typeof(VisualBasicReference&lt;&gt;); an expression of any other type, or a missing one,
		/// gives null.
		/// </summary>
		public static string GetExpressionString(this Argument arg, Type expressionType)
		{
			string res = null;

			if (arg != null && arg.Expression != null && arg.Expression.GetType().IsGenericType && arg.Expression.GetType().GetGenericTypeDefinition() == expressionType)
			{
				res = expressionType.GetPropertyValue<string>(arg.Expression, "ExpressionText");
			}

			return res;
		}

	}
}
