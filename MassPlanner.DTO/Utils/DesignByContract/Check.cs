using System;

namespace MassPlanner.DTO.Utils.DesignByContract
{
    /// <summary>
    /// Design-by-contract checks.
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// Precondition: throws InvalidOperationException with the message when the assertion is
        /// false.
        /// </summary>
        public static void Require(bool assertion, string message)
        {
            if (!assertion)
            {
                throw new InvalidOperationException("Precondition failed: " + message);
            }
        }
    }
}
