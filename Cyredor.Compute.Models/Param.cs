/*
 * Describes one named parameter of a calc, with its description, LaTeX, units, type and position.
 * The owning calc's id and reference are marked JsonIgnore, so JSON output carries only the
 * parameter's own data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class Param
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        public string Latex { get; set; }
        public string Units { get; set; }
        public string Type { get; set; }
        public int Index { get; set; }
        public bool? IsFile { get; set; }

        [Required]
        [JsonIgnore]
        public int CalcId { get; set; }
        [JsonIgnore]
        public Calc Calc { get; set; }

        /// <summary>
        /// A null IsFile counts as false, so only an explicit true returns true.
        /// </summary>
        public bool CheckFile()
        {
            return IsFile ?? false;
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string VariableName { get; set; } = "";
    }
}
