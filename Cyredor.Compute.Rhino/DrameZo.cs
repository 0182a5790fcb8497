using Rhino.PlugIns;

namespace Cyredor.Compute.Rhino;
public class DrameZo : PlugIn
{
    public DrameZo()
    {
        // Each construction overwrites Instance, so the last-loaded plug-in object wins.
        Instance = this;
    }

    ///<summary>Gets the only instance of the DrameZo plug-in.</summary>
    public static DrameZo Instance { get; private set; }
}
