/*
 * Builds the Excel argument name and description for one calc input, marking optional and file
 * inputs and adding the default, units and allowed values to the description. The name can then be
 * shortened, either proportionally or one character at a time, before it is turned into an
 * ExcelArgumentAttribute.
 */
using Cyredor.Compute.Excel.Extensions;
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cyredor.Compute.Excel.Models
{
    public class InputName
    {
        string Name;
        public readonly string Description;
        public int Length => Name.Length;

        public InputName(Input input)
        {
            Name = MakeName(input);
            Description = MakeDescription(input);
        }

        string MakeName(Input input)
        {
            // Optional is checked first, so an optional file input is labelled '(Optional)' only.
            if (input.IsOptional)
            {
                return $"{input.Name} (Optional)";
            }
            if (input.CheckFile())
            {
                return $"{input.Name} (File)";

            }
            return input.Name;
        }
        
        
        string MakeDescription(Input input)
        {
            var desc = "";
            if (input.IsOptional)
            {
                var defaultValue = input.DefaultValue;
                // A default is shown only for optional inputs whose default is not null.
                if(defaultValue != null)
                {
                    desc += $"(Default Value = {defaultValue}) ";
                }
            }
            if(input.CheckFile())
            {
                desc += $"(File Input, enter in file path)";
            }

            if(string.IsNullOrEmpty(input.Units))
            {
                desc += input.Description;
            } else
            {
                desc += input.Description + $" ({input.Units})";
            }
            

            // Allowed values are listed only when the collection is non-null and non-empty.
            if(input.Values != null && input.Values.Any())
            {
                desc += $". Allowable values = [";
                desc += string.Join(", ", input.Values);
                desc += "]. Or any valid integer.";
            }

            return desc;
        }

        public InputName RemoveCharsByPercentage(int spareChars, int inputsTotalLength, out int thisLoses)
        {
            // With a negative spareChars the name shrinks by its share of the total, e.g. -20 * 30
            // / 120 = -5 cuts a 30-character name to 25; integer division rounds toward zero.
            thisLoses =  (spareChars * this.Length / inputsTotalLength);
            Name = Name.Substring(0, Length + thisLoses);
            return this;
        }

        public InputName RemoveOneChar()
        {
            Name = Name.Substring(0, Length - 1);
            return this;
        }

        public ExcelArgumentAttribute ToExcelArgumentAttribute()
        {
            return new ExcelArgumentAttribute()
            {
                Name = Name,
                Description = Description
            };
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
