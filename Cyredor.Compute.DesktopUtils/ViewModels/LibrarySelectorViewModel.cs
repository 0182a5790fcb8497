using Cyredor.Compute.DesktopUtils.Services;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.DesktopUtils.ViewModels;

public class LibrarySelectorViewModel
{
    private readonly ILibraryService _libraryService;

    public LibrarySelectorViewModel(ILibraryService libraryService, string warningMessage)
    {
        _libraryService = libraryService;
        WarningMessage = warningMessage;
    }

    public string WarningMessage { get; }

    public IEnumerable<Library> Libraries { get; private set; } = Enumerable.Empty<Library>();

    public async Task LoadLibrariesAsync()
    {
        Libraries = await _libraryService.GetServices();
    }
}
