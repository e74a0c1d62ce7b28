namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Outcome of CampaignServices.RandomSpinText: whether the spin syntax is well formed and, if
    /// so, one random variant of the text.
    /// </summary>
    public class SpinTextResult
    {
        public bool IsValidSyntax { get; set; }

        /// <summary>
        /// The chosen variant; the text unchanged when the syntax is not valid.
        /// </summary>
        public string Result { get; set; }
    }
}
