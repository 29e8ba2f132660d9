using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow
{
	/// <summary>
	/// A literal or reference expression for an in-argument; the default is a literal with a null
	/// expression.
	/// </summary>
	public class InArgumentValue
	{
		public string Expression { get; set; }

		public InArgumentExpressionType ExpressionType { get; set; }

		public bool IsReference
		{
			get { return ExpressionType == InArgumentExpressionType.Reference; }
		}

		public bool IsLiteral
		{
			get { return ExpressionType == InArgumentExpressionType.Literal; }
		}

		public InArgumentValue()
			: this(InArgumentExpressionType.Literal, null)
		{
			
		}

		public InArgumentValue(InArgumentExpressionType expressionType, string expression)
		{
			Expression = expression;
			ExpressionType = expressionType;
		}
	}

	public abstract class InArgumentDescription : ICloneable
	{
		// Valid if not created from design mode
		public string Name { get; internal set; }

		// Valid if not created from design mode
		public string DisplayName { get; internal set; }

		// Valid if not created from design mode
		public ActivityDescription Parent { get; internal set; }

		// Valid if not created from design mode
		public string DisplayValue { get; internal set; }
				
		public InArgumentValue Value { get; internal set; }

		// Valid if not created from design mode
		public string SourceValuePropertyName { get; internal set; }

		// User can use only global variables for specifying value of this InArgument.
		// This setting will influence total order of activities and Link Dependencies.
		public bool IsGlobalVariablesOnly { get; internal set; }

		public abstract Type StorageType { get; }

		public abstract Type ActualValueType { get; }
		public abstract IEnumerable<Type> SupportedTypes { get; }


		public override string ToString()
		{
			// References print as "[expression] as display value"; literals print their expression
			// only.
			string valueDescription = Value.IsReference ? string.Format("[{0}] as {1}", Value.Expression, DisplayValue) : Value.Expression;
			return string.Format("{0} {1} = {2}", StorageType, Name, valueDescription);
		}

		internal InArgumentDescription()
		{
			Value = new InArgumentValue();
		}

		/// <summary>
		/// The copy is shallow, so it shares the same Value and Parent instances with the original.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// An in-argument whose type follows the in-argument named by PrimaryArgumentName on the same
	/// parent.
	/// </summary>
	internal class SameTypeInArgumentDescription : InArgumentDescription
	{
		public string PrimaryArgumentName { get; internal set; }
		
		public override Type StorageType
		{
			get { return typeof(Object); }
		}

		private Type GetPrimaryArgumentType()
		{
			// Throws if the parent has no in-argument with that primary name.
			return Parent.InArguments.First(a => a.Name == PrimaryArgumentName).ActualValueType;
		}

		public override Type ActualValueType
		{
			get
			{
				switch (Value.ExpressionType)
				{
					case InArgumentExpressionType.Literal:
						return GetPrimaryArgumentType();
					case InArgumentExpressionType.Reference:
						OutArgumentDescription sourceArg = Parent.Policy.FindLinkSource(this);

						// The source's own type is used unless a property is named and the source
						// describes complex properties.
						if (SourceValuePropertyName == null || sourceArg.ComplexObjectProperties == null || !sourceArg.ComplexObjectProperties.Any())
						{
							return sourceArg.Type;
						}

						// Throws if the named property isn't among the source's complex
						// properties.
						return sourceArg.ComplexObjectProperties.First(p => p.Name == SourceValuePropertyName).Type;

					default:
						return null;
				}
			}
		}

		public override IEnumerable<Type> SupportedTypes
		{
			get
			{
				return new[] { GetPrimaryArgumentType() };
			}
		}
	}
}
