namespace MassPlanner.DTO.Utils
{
    /// <summary>
    /// Process-wide settings shared by the programs and the companion assembly.
    /// </summary>
    public static class ClientConstants
    {
        /// <summary>
        /// Copied from Program.IsDevModeActive at start-up; false unless that flag is set.
        /// </summary>
        public static bool IsDevMode { get; set; }
    }
}
