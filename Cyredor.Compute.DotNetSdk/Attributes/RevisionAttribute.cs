using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Controls the display numbers of your calculation. It is recommended to increase the major number on a fundamental change to the calculation, for example, breaking into new sub-calculations. 
    /// Increase the minor number for backwards compatible changes to the calculation, for example, if the top-level method stays the same, but you add new sub-calculations to do this computation.
    /// Increase the patch number for changes to sub-calculations that do not affect the functionality of the primary calculations.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RevisionAttribute : Attribute
    {
        private int major;
        private int minor;
        private int patch;
        private string changelog;

        /// <summary>
        /// This holds the combined text, built once in each constructor and never rebuilt.
        /// </summary>
        private string displayRevision;

        //Keeping existing backend variables for legacy purposes.
        int sequentialRevision;
        /// <summary>
        /// These are set only by the obsolete constructors. The other constructors leave them at 0
        /// and null.
        /// </summary>
        string revisionComments;

        /// <summary>
        /// Controls the display numbers of your calculation. It is recommended to increase the major number on a fundamental change to the calculation, for example, breaking into new sub-calculations. 
        /// Increase the minor number for backwards compatible changes to the calculation, for example, if the top-level method stays the same, but you add new sub-calculations to do this computation.
        /// Increase the patch number for changes to sub-calculations that do not affect the functionality of the primary calculations.
        /// </summary>
        public RevisionAttribute() { }

        /// <summary>
        /// Controls the display numbers of your calculation. It is recommended to increase the major number on a fundamental change to the calculation, for example, breaking into new sub-calculations. 
        /// Increase the minor number for backwards compatible changes to the calculation, for example, if the top-level method stays the same, but you add new sub-calculations to do this computation.
        /// Increase the patch number for changes to sub-calculations that do not affect the functionality of the primary calculations.
        /// </summary>
        /// <param name="major">Changes the major number in the display revision. Will be shown on the portal.</param>
        /// <param name="minor">Changes the minor number in the display revision. Will be shown on the portal.</param>
        /// <param name="patch">Changes the patch number in the display revision. Will be shown on the portal.</param>
        /// <param name="changelog">Comments on the revision. Will be shown on the portal.</param>
        /// <param name="versionSuffix">Additional information displayed after the display revision, stating e.g. whether it is a beta revision or an alpha revision or if a given set of features are associated with a particular software compliance.</param>

        public RevisionAttribute(int major, int minor, int patch, string changelog, string versionSuffix = "")
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
            this.changelog = changelog;

            // The hyphen is added only with a suffix: 1.2.3 for major 1, minor 2 and patch 3, and
            // 1.2.3-beta with the suffix "beta".
            displayRevision = string.IsNullOrEmpty(versionSuffix) ? $"{this.major}.{this.minor}.{this.patch}" : $"{this.major}.{this.minor}.{this.patch}-{versionSuffix}";
        }

        /// <summary>
        /// The major, minor, and patch revision numbers. 
        /// </summary>
        public virtual string DisplayRevision
        {
            // This is null when the parameterless constructor was used.
            get { return displayRevision; }
        }

        /// <summary>
        /// Controls the Major number of the display revision.
        /// </summary>
        public virtual int Major
        {
            get { return major; }
        }

        /// <summary>
        ///  Controls the Minor number of the display revision.
        /// </summary>
        public virtual int Minor
        {
            get { return minor; }
        }

        /// <summary>
        /// Controls the Patch number of the display revision.
        /// </summary>
        public virtual int Patch
        {
            get { return patch; }
        }

        /// <summary>
        /// Comments command on a revision.
        /// </summary>
        public virtual string Changelog
        {
            get { return changelog; }
        }

        /// <summary>
        ///Please use <see cref="DisplayRevision"/> instead.
        /// </summary>
        /// <param name="sequentialRevision">An integer displaying the revsion number.</param>
        /// <param name="revisionComments">Comments on the revision.</param>
        /// <param name="displayRevision">The revision text to display.</param>
        [Obsolete]
        public RevisionAttribute(int sequentialRevision, string revisionComments, string displayRevision)
        {
            this.sequentialRevision = sequentialRevision;
            this.revisionComments = revisionComments;
            // The display text is taken as given, and major, minor and patch stay 0.
            this.displayRevision = displayRevision;
        }

        /// <summary>
        /// Depricated. Please use <see cref="DisplayRevision"/> instead.
        /// </summary>
        /// <param name="sequentialRevision">An integer displaying the revsion number.</param>
        /// <param name="revisionComments">Comments on the revision, stored as the changelog. Makes the displayRevision the sequentialRevision.</param>
        [Obsolete]
        public RevisionAttribute(int sequentialRevision, string revisionComments)
        {
            this.sequentialRevision = sequentialRevision;
            // Here the comments go into the changelog, not into revisionComments, so
            // RevisionComments returns null for attributes built this way.
            changelog = revisionComments;
            // For example, sequential revision 7 displays as "7".
            displayRevision = sequentialRevision.ToString();
        }

        /// <summary>
        /// The sequential revision number.
        /// </summary>
        [Obsolete]
        public virtual int SequentialRevision
        {
            get
            {
                // This is 0 for attributes built with the major, minor and patch constructor.
                return sequentialRevision;
            }
        }

        /// <summary>
        /// Comments on the revision.
        /// </summary>
        [Obsolete]
        public virtual string RevisionComments
        {
            get
            {
                return revisionComments;
            }
        }
    }
}
