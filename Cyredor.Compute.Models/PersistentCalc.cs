/*
 * Stores a persistent id that refers to a calc, together with a string of calc ids and the major,
 * minor and patch numbers of a library version plus that version's id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class PersistentCalc
    {
        /// <summary>
        /// Validation rejects ids longer than 64 characters.
        /// </summary>
        [StringLength(64)]
        public string PersistentCalcID { get; set; }

        [Required]
        public int CalcId { get; set; }

        public string CalcIds { get; set; }
        public int LibraryVersionMajor { get; set; }
        public int LibraryVersionMinor { get; set; }
        public int LibraryVersionPatch { get; set; }
        public int LibraryVersionId { get; set; }
    }
}
