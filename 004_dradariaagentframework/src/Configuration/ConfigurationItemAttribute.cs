using System;
using System.Security.Cryptography;

namespace dradaria.agent.framework.Configuration
{
    /// <summary>
    /// Marks a field or property, public or not, of a ConfigurationFile subclass to be saved and
    /// loaded. An encrypted item is stored protected with ProtectedData, the given entropy (each
    /// int taken as one byte) and scope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigurationItemAttribute : Attribute
    {
        public ConfigurationItemAttribute() { }

        public ConfigurationItemAttribute(bool encrypted, int[] entropy, DataProtectionScope scope)
        {
            Encrypted = encrypted;
            Entropy = entropy;
            Scope = scope;
        }

        public bool Encrypted { get; private set; }

        public int[] Entropy { get; private set; }

        public DataProtectionScope Scope { get; private set; }
    }
}
