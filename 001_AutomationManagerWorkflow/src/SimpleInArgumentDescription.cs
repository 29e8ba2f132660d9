namespace AutomationManager.Workflow
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Describes an in-argument with one fixed type that serves as its storage type, its actual
    /// value type and its only supported type. Because of this, the type check in link clean-up
    /// passes once Type is set.
    /// </summary>
    internal class SimpleInArgumentDescription : InArgumentDescription
    {
        private Type _type;

        private IEnumerable<Type> _supportedTypes;

        public Type Type
        {
            get
            {
                return _type;
            }

            internal set
            {
                // Setting Type rebuilds the one-element SupportedTypes array, and before the first
                // set that array is null.
                _type = value;
                _supportedTypes = new[] { _type };
            }
        }
        
        public override Type StorageType
        {
            get
            {
                return this.Type;
            }
        }

        public override Type ActualValueType
        {
            get
            {
                return this.Type;
            }
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return _supportedTypes;
            }
        }
    }
}
