namespace Cyredor.Compute.DotNetSdk.Enums
{
    /// <summary>
    /// Version availability for the released version of Cyredor.Compute to the marketplace.
    /// </summary>
    public enum LibraryVersionStatus
    {
        /// <summary>
        /// Version is available to computing nodes on all environments.
        /// </summary>
        Public = 1,
        /// <summary>
        /// Version is available to computing nodes on all environments, but results are published in background mode. This is not a method testing or quality assurance status.
        /// </summary>
        Background,
        /// <summary>
        /// Version is available to computing nodes on all environments, but results are published in labs mode. This is not a method testing or quality assurance status.
        /// </summary>
        Labs,
        /// <summary>
        /// Version only available to library developers.
        /// </summary>
        EndOfLife
    }
}
