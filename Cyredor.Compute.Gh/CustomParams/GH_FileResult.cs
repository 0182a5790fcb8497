/*
 * Wraps a FileResult as Grasshopper goo so it can flow through FileResultParameter. Write
 * serializes the whole wrapper to JSON under one string key. Read parses that string back and
 * keeps its FileResult, which depends on FileResult's JSON constructor and public fields. Casting
 * out succeeds only toward FileResult or one of its base types, and casting in always fails.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using System.Linq;
using System.Text;

namespace Cyredor.Compute.Gh.CustomParams
{
    public class GH_FileResult : IGH_Goo
    {
        private const string GH_Item_Name = "DrameZo_file";
        public FileResult FileResult;

        public GH_FileResult()
        {

        }

        public GH_FileResult(FileResult fileResult)
        {
            this.FileResult = fileResult;
        }

        public override string ToString()
        {
            return this.FileResult.ToString();
        }

        #region Variables
        /// <summary>
        /// Valid exactly when a FileResult is set; IsValidWhyNot never gives a reason.
        /// </summary>
        public bool IsValid
        {
            get => FileResult != null;
        }
        public string IsValidWhyNot
        {
            get
            {
                return string.Empty;
            }
        }
        public string TypeName
        {
            get
            {
                return "DrameZo File";
            }
        }
        public string TypeDescription
        {
            get
            {
                return "A file download object from DrameZo";
            }
        }
        #endregion

        #region Methods
        public bool CastFrom(object source)
        {
            return false;
        }

        /// <summary>
        /// With T as object or FileResult the test passes, but with T as string it fails. If
        /// FileResult is null, target is null and true is still returned.
        /// </summary>
        public bool CastTo<T>(out T target)
        {
            // Only a file result target takes the value; any other type is refused.
            if (typeof(T).IsAssignableFrom(typeof(FileResult)))
            {
                target = (T)(object)this.FileResult;
                return true;
            }
            target = default;
            return false;
        }

        /// <summary>
        /// The copy constructor gives the duplicate its own FileResult object, so changing its
        /// fields does not touch the original.
        /// </summary>
        public IGH_Goo Duplicate()
        {
            return new GH_FileResult(new FileResult(this.FileResult));
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        /// <summary>
        /// The stored string holds a whole serialized wrapper. It is parsed into a temporary
        /// GH_FileResult, and that object's FileResult is taken over.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            var thisObj = JsonConvert.DeserializeObject<GH_FileResult>(reader.GetString(GH_Item_Name));
            this.FileResult = thisObj.FileResult;
            return true;
        }

        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IWriter writer)
        {
            // Read looks for the same GH_Item_Name key, so the two must match.
            string serialized = JsonConvert.SerializeObject(this);
            writer.SetString(GH_Item_Name, serialized);
            return true;
        }

        #endregion
    } // end of class
}
