/*
 * Holds fixed names and endpoints: the version text and installer URLs read by Api, and the app
 * name used for the temp download folder and for messages.
 */
namespace DorlaDor
{
    public static class Globals
    {
        internal static string AppName = "DrameZo";
        internal static string InstallerName = "DrameZo.exe";
        internal static string ReleasesEndpoint = "https://vsrm.dev.azure.com/dramezodevops/DrameZo/_apis/release/deployments?api-version=5.0&definitionId=4&deploymentStatus=succeeded";
        internal static string InstallerEndpoint = "https://downloads.example/installer/DrameZo.exe";
        internal static string VersionTxtEndpoint = "https://downloads.example/installer/version.txt";
    }
}
