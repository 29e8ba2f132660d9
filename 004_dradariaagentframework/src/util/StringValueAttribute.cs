using System;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A text for an enum value, read back with StringValueUtil.GetEnumStringValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        private string value;

        public StringValueAttribute(string value)
        {
            this.value = value;
        }

        public string StringValue
        {
            get { return value; }
        }
    }
}
