/*
 * Maps type names used in policy text to .NET types and back. Lookup by name matches only the
 * listed spellings and throws KeyNotFoundException for any other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PolicyExecutor;
namespace AutomationManager.Workflow.Utilities
{
    public static class TypeNamesHelper
    {
        private static readonly Dictionary<string, Type> _typeNamesDictionary;

        static TypeNamesHelper()
        {
            _typeNamesDictionary = new Dictionary<string, Type>
            {
                { "string", typeof(string) },
                { "String", typeof(string) },
                { "number", typeof(double) },
                { "Number", typeof(double) },
                { "date", typeof(DateTime) },
                { "Date", typeof(DateTime) },
                { "password", typeof(Password) },
            };
        }

        public static Type GetTypeByLiteral(this string literal)
        {
            return _typeNamesDictionary[literal];
        }

        /// <summary>
        /// Several keys map to each type, and the first one the dictionary enumerates is returned.
        /// First throws InvalidOperationException for a type with no entry.
        /// </summary>
        public static string GetLiteralByType(this Type type)
        {
            return _typeNamesDictionary.Keys.First(k => GetTypeByLiteral(k) == type);
        }
    }
}
