/*
 * Describes an in-argument that accepts any of several types. It stores its value as object and
 * works out the type of its current value from the kind of expression it holds. Literals count as
 * strings. References are resolved through the parent policy's link source and, when a source
 * property name is set, narrowed to that property of a complex source object. SupportedTypes
 * returns the same array that the Types setter stores.
 */
namespace AutomationManager.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class MultitypedInArgumentDescription : InArgumentDescription
    {
        private IEnumerable<Type> _types;

        public IEnumerable<Type> Types
        {
            get
            {
                return _types;
            }

            internal set
            {
                // ToArray copies the incoming sequence once, so each read of Types or
                // SupportedTypes sees a fixed array rather than re-running a query. A null value
                // throws ArgumentNullException here.
                _types = value.ToArray();
            }
        }
        
        public override Type StorageType
        {
            get
            {
                return typeof(object);
            }
        }

        public override Type ActualValueType
        {
            get
            {
                // The result feeds the SupportedTypes check in link clean-up. A null result there
                // means the link counts as unsupported unless null is itself listed.
                switch (this.Value.ExpressionType)
                {
                    case InArgumentExpressionType.Literal:
                        return typeof(string);
                    case InArgumentExpressionType.Reference:
                        {
                            // Null means no out argument references this expression, so the link
                            // is unresolved.
                            var source = Parent.Policy.FindLinkSource(this);
                            if (source == null)
                            {
                                return null;
                            }
                            if (SourceValuePropertyName == null || source.ComplexObjectProperties == null || !source.ComplexObjectProperties.Any())
                            {
                                return source.Type;
                            }
                            // First throws InvalidOperationException when no complex property has
                            // the name given by SourceValuePropertyName.
                            var targetProperty =
                                source.ComplexObjectProperties.First(p => p.Name == SourceValuePropertyName);
                            return targetProperty.Type;
                        }
                    default:
                        return null;
                }
            }
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return _types;
            }
        }
    }
}
