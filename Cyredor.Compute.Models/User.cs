/*
 * Describes a user account with names, desktop-use details, access times and the user's libraries
 * and calc records. Join and last-access times default to the UTC moment of construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class User
    {
        public int UserId { get; set; }
        [Required]
        public string Username { get; set; }
        public string First { get; set; }
        public string Last { get; set; }
        public bool HasUsedDesktop { get; set; }
        public DateTimeOffset UserSince { get; set; } = DateTimeOffset.UtcNow;

        public DateTimeOffset LastAccess { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Starts at DateTimeOffset.MinValue and is stored apart from the HasUsedDesktop flag.
        /// </summary>
        public DateTimeOffset DateUsedDesktop { get; set; } = DateTimeOffset.MinValue;
        /// <summary>
        /// Both lists start empty rather than null, so items can be added without a null check.
        /// </summary>
        public List<Library> Libraries { get; set; } = new List<Library>();

        public List<CalcRecord> CalcRecords { get; set; } = new List<CalcRecord>();

        /// <summary>
        /// Leaves Username null; the Required rule is enforced only when the model is validated.
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// Sets only the three name fields; the id, flags, dates and lists keep their defaults.
        /// </summary>
        public User(string username, string first, string last)
        {
            Username = username;
            First = first;
            Last = last;
        }
    }
}
