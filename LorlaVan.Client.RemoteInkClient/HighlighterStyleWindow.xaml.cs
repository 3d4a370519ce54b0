/*
 * Highlighter flyout with two color buttons. On load it wires both buttons and selects green as
 * the default. Choosing a color marks that button selected, clears the other one, then sets a
 * width of 21, the button's color and an alpha of 0.5. Each setter in the base raises
 * OnPenStyleChanged and restarts the auto-hide timer, so one choice raises the event three times.
 */
using System.Windows;
using System.Windows.Controls;
using LorlaVan.Shared.ClientMessaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Styling options for the highlighter pen in root menu
    /// </summary>
    //Contains colors and pointer
    internal partial class HighlighterStyleWindow : StrokeStyleWindowBase
    {
        //Width of highlighter - 21
        //Opacity of highlighter - .5
        private const int HIGHLIGHTER_THICKNESS = 21;
        private const float HIGHLIGHTER_OPACITY = 0.5f;

        public HighlighterStyleWindow()
        {
            InitializeComponent();
            Loaded += HighlighterStyleWindow_Loaded;
        }

        protected void HighlighterStyleWindow_Loaded(object sender, RoutedEventArgs args)
        {
            greenHilighterBttn.ColorSelected += OnColorSelected;
            yellowHilighterBttn.ColorSelected += OnColorSelected;
            // Applying green here gives the pen a width and color before the user picks one.
            OnColorSelected(greenHilighterBttn);
        }

        public float StrokeOpacity
        {
            get
            {
                // With no color there is no alpha, so the getter reports 0 and the setter does
                // nothing.
                if (StrokeColor != null)
                {
                    // ScA is alpha as a float from 0 to 1, so 0.5 is half opacity.
                    return StrokeColor.Value.ScA;
                }
                return 0;
            }
            set
            {
                if (StrokeColor != null)
                {
                    var newColor = StrokeColor.Value;
                    newColor.ScA = value;
                    // Color is a struct, so the changed copy must be assigned back for the setter
                    // to store it and raise the event.
                    StrokeColor = newColor;
                }
            }
        }

        private void OnColorSelected(ColorButtonBase sender)
        {
            // This assumes the sender is one of the two buttons; any other sender clears green.
            var unselect = (sender == greenHilighterBttn ? yellowHilighterBttn : greenHilighterBttn);

            sender.IsSelected = true;
            unselect.IsSelected = false;

            StrokeWidth = HIGHLIGHTER_THICKNESS;
            StrokeColor = sender.CurrentColor;
            // This must follow the color assignment, or the button color's own alpha would
            // overwrite the 0.5.
            StrokeOpacity = HIGHLIGHTER_OPACITY;
        }

        public override double GetPointerOffset()
        {
            // The offset is the pointer polygon's left margin plus the X of its third point.
            return (pointer.Margin.Left + pointer.Points[2].X);
        }
    }
}
