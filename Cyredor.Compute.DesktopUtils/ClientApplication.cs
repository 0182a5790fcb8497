namespace Cyredor.Compute.DesktopUtils;

/// <summary>
/// The desktop program a part runs in.
/// </summary>
public enum ClientApplication
{
    Dynamo,
    Grasshoppper,
    Excel,
    Updater,
}
