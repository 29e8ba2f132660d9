using System;
using System.Collections.Generic;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A component's values for the server (ComponentStatusUpdate): one T_Config named after the
    /// component whose complex values are one level deep, each a key with its one value as text.
    /// A key added again takes the later value.
    /// </summary>
    public class OneDeepComplexTConfig
    {
        private readonly string componentName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public OneDeepComplexTConfig(string componentName)
        {
            this.componentName = componentName;
        }

        public void AddComplexValue(string key, object value)
        {
            values[key] = Convert.ToString(value);
        }

        public IEnumerable<KeyValuePair<string, string>> GetValues()
        {
            return values;
        }

        public T_Config[] ToArray()
        {
            List<T_Config> complexValues = new List<T_Config>();
            foreach (KeyValuePair<string, string> value in values)
            {
                complexValues.Add(new T_Config { Key1 = value.Key, Values = new[] { value.Value } });
            }
            return new[] { new T_Config { Key1 = componentName, ComplexValues = complexValues.ToArray() } };
        }
    }
}
