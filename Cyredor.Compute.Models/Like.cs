/*
 * Records one user's like of one calc, linking the two by foreign-key id and navigation property,
 * and stamping the UTC time the object is created.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class Like
    {
        [Required]
        public int LikeId { get; set; }
        [Required]
        public int UserId { get; set; }
        public User User { get; set; }
        public string PersistentCalcID { get; set; }

        [Required]
        public int CalcId { get; set; }
        public Calc Calc { get; set; }

        /// <summary>
        /// Defaults to the construction moment in UTC; any later assignment replaces it.
        /// </summary>
        public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;
    }
}
