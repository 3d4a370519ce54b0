using System;
using System.Drawing;
using System.Windows.Media;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// The rectangle is nullable, so handlers must accept null.
    /// </summary>
    public delegate void OnOverlayWindowLocationChangedHandler(Rectangle? rect);

    // Responsible for initialization and conversions to manage the transparent 
    // overlay window that is laid over the sharer's desktop window
    public interface IOverlayController : IDisposable
    {
        bool TryInitialize();

        /// <summary>
        /// A raw native handle; it is not owned or released through this interface.
        /// </summary>
        IntPtr TargetWindowHandle { get; }

        // Transform from desktop screen coordinates into the overlay window's WPF local coordinate system
        Matrix? TargetWindowToOverlayTransformation(IntPtr overlayWindowHandle);

        event OnOverlayWindowLocationChangedHandler OnOverlayWindowLocationChanged;

        bool IsFullScreen { get; }

        // used to inform Overlay Controller that corresponding call window was Iconified part the Smart.ConnectorForLync.Persn application
        bool IsIconic { get; }

        // Call Window bounds part of the Smart.ConnectorForLync.Persn application
        Rectangle? OverlayContainerBounds { get; }

        // Sharing Application bounds portion that is covered by Call Window
        Rectangle? AreaUnderTarget { get; }

        /// <summary>
        /// Works from host sharing bounds instead of a window handle. The result is nullable, so
        /// callers must handle null.
        /// </summary>
        Matrix? TargetWindowToHostTransformation(Rectangle hostSharingBounds);
    }
}
