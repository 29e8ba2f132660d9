/*
 * Describes a workflow variable: its name, type, default value and the sequence that holds it.
 * Equality compares only name and type, which PolicyEditor.Delete depends on when it removes a
 * description with Except.
 */
using System;
using PolicyExecutor;

namespace AutomationManager.Workflow
{
    /// <summary>
    /// A type that describes a variable
    /// </summary>
    public class VariableDescription : IEquatable<VariableDescription>, ICloneable
    {
        public VariableDescription(string name, Type type, object defaultValue = null, SequenceDescription parent = null)
        {
            Name = name;
            Type = type;
            Parent = parent;
            DefaultValue = defaultValue;
        }

        public string Name { get; internal set; }
        public Type Type { get; internal set; }
        public SequenceDescription Parent { get; internal set; }
        public object DefaultValue { get; internal set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", Type, Name);
        }

        /// <summary>
        /// Returns false when other is null, has an empty name or has no type; otherwise both name
        /// and type must match.
        /// </summary>
        public bool Equals(VariableDescription other)
        {
            if (other == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(other.Name) || other.Type == null)
            {
                return false;
            }
            
            return Name.Equals(other.Name) && Type == other.Type;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal variables hash alike; a null
        /// part counts as zero.
        /// </summary>
        public override int GetHashCode()
        {
            int part1 = Name == null ? 0 : Name.GetHashCode();
            int part2 = Type == null ? 0 : Type.GetHashCode();

            return part1 ^ part2;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares its Type, Parent and DefaultValue objects
        /// with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
