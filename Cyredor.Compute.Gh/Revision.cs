/*
 * Parses a changelog entry's revision string into three numbers, compares revisions by those
 * numbers, and picks the highest of a list. Text keeps the string without any '-' suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyredor.Compute.Models;

namespace Cyredor.Compute.Gh
{
    internal class Revision
    {
        public string Text { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }

        /// <summary>
        /// Everything from the first '-' is dropped, so "1.4.2-beta" gives Text "1.4.2" and Major
        /// 1, Minor 4, Patch 2. Text with fewer than three dot parts, or a part that is not
        /// numeric, throws.
        /// </summary>
        public Revision(ChangeLogEntry entry)
        {
            if (entry.Revision.Contains('-'))
            {
                Text = entry.Revision.Split('-')[0];
            }
            else
            {
                Text = entry.Revision;
            }

            var parts = Text.Split('.');
            Major = Convert.ToInt32(parts[0]);
            Minor = Convert.ToInt32(parts[1]);
            Patch = Convert.ToInt32(parts[2]);
        }

        /// <summary>
        /// Only the numbers are compared, so "1.2.3-beta" equals "1.2.3"; two null operands are
        /// equal.
        /// </summary>
        public static bool operator ==(Revision a, Revision b)
        {
            if (a is null)
            {
                return b is null;
            }

            if ((a.Major == b.Major) && (a.Minor == b.Minor) && (a.Patch == b.Patch))
            {
                return true;
            }

            return false;
        }

        public static bool operator !=(Revision a, Revision b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The comparison is numeric at each level, so 1.10.0 is greater than 1.9.5 because Minor
        /// 10 beats 9.
        /// </summary>
        public static bool operator >(Revision a, Revision b)
        {
            if (a.Major != b.Major)
            {
                return a.Major > b.Major;
            }

            if (a.Minor != b.Minor)
            {
                return a.Minor > b.Minor;
            }

            return a.Patch > b.Patch;
        }

        public static bool operator <(Revision a, Revision b)
        {
            return b > a;
        }

        /// <summary>
        /// Returns null for an empty list. Because the comparison is a strict greater-than, the
        /// earliest entry is kept when two revisions tie.
        /// </summary>
        public static Revision Newest(List<ChangeLogEntry> changeLogs)
        {
            Revision newestRevision = null;

            foreach (var item in changeLogs)
            {
                var revision = new Revision(item);

                if (newestRevision is null)
                {
                    newestRevision = revision;
                }
                else if (revision > newestRevision)
                {
                    newestRevision = revision;
                }
            }
            
            return newestRevision;
        }
    }
}
