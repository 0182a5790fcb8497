/*
 * An output parameter of a calc: it inherits every Param field and adds an id and file type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models
{
    [Serializable]
    public class Output : Param
    {
        public int OutputId { get; set; }
        public string FileType { get; set; }
    }
}
