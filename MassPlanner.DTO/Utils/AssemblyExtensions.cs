using System;
using System.Reflection;

namespace MassPlanner.DTO.Utils
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Version of the running program (the entry assembly), sent to the server at login and
        /// compared with the latest published version.
        /// </summary>
        public static Version GetEntryAssemblyVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            return assembly.GetName().Version;
        }
    }
}
