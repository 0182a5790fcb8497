namespace Cyredor.Compute.DotNetSdk.Enums
{
    /// <summary>
    /// Quality of calculation.
    /// </summary>
    public enum LevelOfReview
    {
        /// <summary>
        /// The calculation is not complete, for example it is missing documentation, tests or cross checks.
        /// </summary>
        WorkInProgress,
        /// <summary>
        /// The calculation is complete.
        /// </summary>
        Complete,
        /// <summary>
        /// The calculation is complete and has been tested.
        /// </summary>
        CompleteWithTests,
        /// <summary>
        /// The calculation is complete, has been tested and has a supporting calculation.
        /// </summary>
        CompleteWithTestsAndSupportingCalculation,
        /// <summary>
        /// The calculation is complete and has been externally reviewed, tested and cross checked.
        /// </summary>
        CompleteWithTestsAndSupportingCalculationAndExternalReview,
    }
}
