// Stand-in for RhinoCommon (not served): Rhino creates one object of a plug-in's PlugIn class when
// it loads the plug-in.
namespace Rhino.PlugIns
{
    public abstract class PlugIn { }
}
