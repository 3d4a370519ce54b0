/*
 * Color button whose color is chosen through a Windows Forms ColorDialog, starting as Transparent
 * to mean nothing has been picked. On a left-button release it opens the dialog when no color is
 * set yet or when the release lands on a Polygon in OuterArrow. Otherwise, and after the dialog
 * returns OK, it raises ColorSelected. The dialog's custom colors are read from and written back
 * to Config.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using LorlaVan.Shared.ClientMessaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Interaction logic for CustomColorButton.xaml
    /// </summary>
    //Custom color button
    internal partial class CustomColorButton : ColorButtonBase
    {
        System.Windows.Forms.ColorDialog
            colorPicker = new System.Windows.Forms.ColorDialog();
        
        public CustomColorButton()
        {
            this.DataContext = this;
            InitializeComponent();

            CurrentColor = Colors.Transparent;
            // The preview event runs before the Button's own mouse handling, and ColorSelected is
            // raised from here instead of from OnClick.
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(CustomColorButton_MouseLeftButtonUp);

            colorPicker.AllowFullOpen = true;
            colorPicker.AnyColor = true;
            colorPicker.SolidColorOnly = false;
            colorPicker.Color = System.Drawing.Color.White;
            colorPicker.CustomColors = Config.CustomColors;
        }

        private Color ConvertDrawingToMediaColor(System.Drawing.Color dc)
        {
            // The channels are copied one for one, so alpha survives the round trip through the
            // dialog.
            return Color.FromArgb(dc.A, dc.R, dc.G, dc.B);
        }

        private System.Drawing.Color ConvertMediaToDrawingColor(Color mc)
        {
            return System.Drawing.Color.FromArgb(mc.A, mc.R, mc.G, mc.B);
        }

        private void CustomColorButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point ptMouse = e.GetPosition(OuterArrow);
            HitTestResult result = VisualTreeHelper.HitTest(OuterArrow, ptMouse);

            // The && binds tighter than ||. After red is chosen, a release on the body selects red
            // without a dialog, while a release on the arrow polygon reopens it.
            if (CurrentColor == Colors.Transparent || result != null && result.VisualHit is Polygon)
            {
                // The dialog is seeded with the current color so it opens on it.
                colorPicker.Color = ConvertMediaToDrawingColor(CurrentColor);
                if (colorPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CurrentColor = ConvertDrawingToMediaColor(colorPicker.Color);
                    Config.CustomColors = colorPicker.CustomColors;
                }
                else 
                { 
                    // On cancel the color is left as it was and ColorSelected is not raised.
                    e.Handled = true; return; 
                }
            }
            OnCompletedClick();
        }

        /// <summary>
        /// Left empty so that a click raises ColorSelected only once, through the mouse handler.
        /// </summary>
        protected override void OnClick()
        {
        }
    }
}
