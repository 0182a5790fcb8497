/*
 * Holds one calculation mapped to the Calcs table: descriptive text, version numbers, list-valued
 * metadata, its Inputs and Outputs and the LibraryVersion it belongs to. CheckForFileInputs and
 * CheckForFileOutputs scan those two lists and report whether any entry's CheckFile returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class Calc
    {
        [StringLength(64)]
        public string PersistentCalcID { get; set; }

        public int CalcId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Fullname { get; set; }

        public string Api { get; set; }

        /// <summary>
        /// The full file version in the format [Major].[Minor].[BuildNumber].[Revision]
        /// </summary>
        public string Version { get; set; }

        public bool IsCtor { get; set; }

        public bool IsStatic { get; set; }

        public string AuthorEmail { get; set; }

        /// <summary>
        /// List properties start as empty lists, so callers can add to a new Calc without a null
        /// check; in the Calcs table each is one string column.
        /// </summary>
        public List<string> AdditionalAuthors { get; set; } = new List<string>();

        public List<string> Assumptions { get; set; } = new List<string>();

        public List<string> AdditionalInformationLinks { get; set; } = new List<string>();

        public int LevelOfReviewId { get; set; }

        public string LevelOfReview { get; set; }

        public string Revision { get; set; }

        public List<string> Revisions { get; set; } = new List<string>();

        public List<string> Tags { get; set; } = new List<string>();

        public List<ChangeLogEntry> ChangeLog { get; set; } = new List<ChangeLogEntry>();

        public List<Input> Inputs { get; set; } = new List<Input>();

        public List<Output> Outputs { get; set; } = new List<Output>();

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Patch { get; set; }

        /// <summary>
        /// Returns false for an empty Inputs list; Enumerable.Any throws ArgumentNullException if
        /// Inputs has been set to null. CheckForFileOutputs works the same way on Outputs.
        /// </summary>
        public bool CheckForFileInputs()
        {
            if (Inputs.Any(i => i.CheckFile()))
            {
                return true;
            }
            return false;
        }

        public bool CheckForFileOutputs()
        {
            if (Outputs.Any(o => o.CheckFile()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts either true, false or null. Null means that the information has not been retrieved yet.
        /// </summary>
        public bool? HasFileOutputs { get; set; }

        [Required]
        public int LibraryVersionId { get; set; }
        /// <summary>
        /// Navigation for LibraryVersionId; deleting that version cascades to this calc in the
        /// database.
        /// </summary>
        public LibraryVersion LibraryVersion { get; set; }

        /// <summary>
        /// Unlike the other lists, InputGroups has no initializer and stays null until assigned or
        /// loaded.
        /// </summary>
        public List<InputGroup> InputGroups { get; set; }
    }
}
