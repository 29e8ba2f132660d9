/*
 * Holds build details: the application name, the build time and the executing assembly's version.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace ValteMex
{
    class BuildInfo
    {
	
	public static readonly string ApplicationName="Automation Manager";
        /// <summary>
        /// RoundtripKind keeps the trailing Z, so BuildTime has DateTimeKind.Utc.
        /// </summary>
        public static readonly DateTime BuildTime=DateTime.Parse("2019-04-09T19:30:31.1031680Z",null,DateTimeStyles.RoundtripKind);
        public static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version;
    }
}
