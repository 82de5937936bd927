/*
 * Exposes twelve read-only MenuItem properties that implementers supply and callers read by name.
 * None of them takes arguments.
 */
using Lightning.MAUI.Core.Model;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;

namespace Lightning.MAUI.Core.Infrastructure;

public interface IMenuItemFactory
{
    MenuItem CaptureTneMenuItem { get; }

    MenuItem GalleryMenuItem { get; }

    MenuItem FieldReportMenuItem { get; }

    MenuItem EmailInsuredMenuItem { get; }

    MenuItem EmailInsurerMenuItem { get; }

    MenuItem CallInsuredMenuItem { get; }

    MenuItem CallInsurerMenuItem { get; }

    MenuItem NavigateMenuItem { get; }

    MenuItem CapturePhotoMenuItem { get; }

    MenuItem ToolBoxMenuItem { get; }

    MenuItem ActivityLogMenuItem { get; }

    MenuItem ContentsInventoryLogMenuItem { get; }
}
