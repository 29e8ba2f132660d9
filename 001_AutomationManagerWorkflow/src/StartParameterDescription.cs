/*
 * Describes a start parameter by name, display name, type and default value.
 */
namespace AutomationManager.Workflow
{
    using System;

    public class StartParameterDescription
    {
        public StartParameterDescription(string name, string displayName, Type type, object defaultValue)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Type = type;
            // For a DateTime type, a non-empty default is converted and stored as text in the
            // "yyyy-MM-ddTHH:mm:ss" format. Null, empty or non-DateTime defaults are stored
            // unchanged.
            this.DefaultValue = (type == typeof(DateTime) && defaultValue != null && !string.IsNullOrEmpty(defaultValue.ToString()))
                                        ? Convert.ToDateTime(defaultValue).ToString("yyyy-MM-ddTHH:mm:ss") : defaultValue;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public Type Type { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Prints the type before the name, for example "System.Int32 Count".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", Type, Name);
        }
    }
}
