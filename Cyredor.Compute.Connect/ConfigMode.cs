// ReSharper disable InconsistentNaming
namespace Cyredor.Compute.Connect;

public enum ConfigMode
{
    DEFAULT,
    PROXY,
    FUNC_SERVICE,
    LATEST,
}
