// Stand-in for the pen and board software's SDK (LorlaVan.Client.InteropSBSDK): the drawing tool
// the board reports and the client builds for its own toolbar. Written from the client's calls.
using System.Windows.Media;

namespace LorlaVan.Client.InteropSBSDK
{
    public enum DrawingToolType
    {
        PEN,
        HIGHLIGHTER,
        ERASER,
        SELECTION
    }

    public enum ToolSource
    {
        /// <summary>Made by the application itself.</summary>
        TOOLSOURCE_NONE,
        /// <summary>Picked up from the board's pen tray.</summary>
        TOOLSOURCE_SMARTBOARD
    }

    public class DrawingTool
    {
        public DrawingTool(DrawingToolType type, int width, Color? color)
        {
            Type = type;
            StrokeWidth = width;
            StrokeColor = color;
        }

        public DrawingToolType Type { get; private set; }

        /// <summary>Null for tools without a colour, such as the eraser.</summary>
        public Color? StrokeColor { get; set; }

        public int StrokeWidth { get; set; }

        public ToolSource Source { get; }
    }
}
