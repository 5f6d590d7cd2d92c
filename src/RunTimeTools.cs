/*
 * Tells whether the executing assembly was built with the "Debug" configuration, and caches the
 * answer in static fields.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Calrito.EDIC.ConfigData
{
    class RunTimeTools
    {
#region class member variables
        protected static bool debugEvaluated_ = false;
        protected static bool debugMode_ = false;
#endregion class member variables
        
#region functions

        /// <summary>
        /// The first call reads the executing assembly's AssemblyConfigurationAttribute; if that
        /// fails, debug mode is assumed. Later calls return the cached value.
        /// </summary>
        public static bool DebugMode()
        {
            if (!debugEvaluated_)
            {
                try
                {
                    debugMode_ = ((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute))).Configuration == "Debug";
                }
                catch (Exception)
                {
                    debugMode_ = true; // defaulting to DEBUG MODE TRUE if getting info fails
                }
                debugEvaluated_ = true;
            }
            return debugMode_;
        }

        /// <summary>
        /// Reads the same attribute, without the fallback, on every call until DebugMode has cached
        /// a value.
        /// </summary>
        public static bool DebugModeOfCaller()
        {
            if (!debugEvaluated_)
            {
                debugMode_ = ((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute))).Configuration == "Debug";
            }
            return debugMode_;
        }

#endregion functions

    }
}
