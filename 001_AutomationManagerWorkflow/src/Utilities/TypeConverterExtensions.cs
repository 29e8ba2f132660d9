using System.ComponentModel;

namespace AutomationManager.Workflow.Utilities
{
    public static class TypeConverterExtensions
    {
        /// <summary>
        /// Checks whether a value is valid for a TypeConverter
        /// <para>value is valid if it can be successfully converted
        /// to the destination type through
        /// TypeConverter.ConvertFrom(value)</para>
        /// </summary>
        public static bool IsValidWithCurrentCulture(this TypeConverter converter, object value)
        {
            // A null value counts as valid when ConvertFrom(null) does not throw, since the
            // CanConvertFrom check is skipped for null.
            bool result = true;
            try
            {
                if (value == null || converter.CanConvertFrom(value.GetType()))
                {
                    converter.ConvertFrom(value);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }
}
