/*
 * Stores one banned file extension, normalised by the string constructor to lower case with a
 * leading dot.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class BannedFileType
    {
        [Required]
        public int BannedFileTypeId { get; set; }

        [Required]
        public string Type { get; set; }

        public BannedFileType() { }

        public BannedFileType(string type)
        {
            type = type.ToLower();
            // Both "PDF" and ".pdf" end as ".pdf".
            if (!type.StartsWith(".")){
                type = "." + type;
            }
            Type = type;
        }
    }
}
