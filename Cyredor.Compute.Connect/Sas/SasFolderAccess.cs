/*
 * Carries a SAS URI, a container type whose name selects the Data Lake file system, and the folder
 * used as the upload directory.
 */
namespace Cyredor.Compute.Connect.Sas;

public enum SasContainerTypes
{
    Input,
    Output
}

public class SasFolderAccess
{
    public readonly SasContainerTypes ContainerType;
    public readonly string FolderName;
    public readonly Uri SasUri;

    public SasFolderAccess(SasContainerTypes containerType, string folderName, Uri sasUri)
    {
        ContainerType = containerType;
        FolderName = folderName;
        SasUri = sasUri;
    }
}
