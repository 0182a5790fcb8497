namespace Cyredor.Compute.Rhino
{
    public partial class DrameZo : global::Rhino.PlugIns.PlugIn
    {
        /// <summary>
        /// Host constructs this once on load; constructor records it as the shared instance.
        /// </summary>
        public DrameZo()
        {
            // Later constructions overwrite Instance with the newest object.
            Instance = this;
        }
    }
}
