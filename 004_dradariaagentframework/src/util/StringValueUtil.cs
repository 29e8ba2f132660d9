using System;
using System.Reflection;

namespace dradaria.agent.framework.util
{
    public static class StringValueUtil
    {
        /// <summary>
        /// The StringValue text of an enum value; null when the value has no StringValue attribute
        /// or it cannot be read (the error is logged).
        /// </summary>
        public static string GetEnumStringValue(Enum value, AgentLog logger)
        {
            try
            {
                FieldInfo field = value.GetType().GetField(value.ToString());
                StringValueAttribute[] attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].StringValue;
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                    logger.ErrorFormat("GetEnumStringValue: {0}, Exception: {1}", value, e);
            }
            return null;
        }
    }
}
