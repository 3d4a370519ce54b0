using System.Windows;
using System;
using LorlaVan.Client.InteropSBSDK;
using System.Windows.Input;
using Mouse = System.Windows.Input.Mouse;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Interaction logic for PenStyleWindow.xaml
    /// </summary>
    internal partial class PenStyleWindow : StrokeStyleWindowBase
    {
        /// <summary>
        /// A collection of <see cref="ColorButtonBase"/>-derived elements in the flyout
        /// </summary>
        private ColorButtonBase[] colorButtons;

        /// <summary>
        /// A collection of <see cref="ThicknessButtonBase"/>-derived elements 
        /// in the flyout.
        /// </summary>
        private ThicknessButtonBase[] thicknessButtons;
        
        public PenStyleWindow()
        {
            InitializeComponent();
            this.Loaded += this.PenStyleWindow_Loaded;
        }

        #region CLASS OVERRIDES

        /// <summary>
        /// Load the color buttons and thickness buttons into arrays when loaded
        /// Once loaded, attach events to OnColorSelected and OnThicknessSelected
        /// for each button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        protected void PenStyleWindow_Loaded(object sender, RoutedEventArgs args)
        {
            // The button arrays are built on Loaded, once the named XAML elements exist; before
            // that, selection handlers would hit null arrays.
            this.colorButtons = new ColorButtonBase[] { this.blackPenBttn, this.redPenBttn, this.greenPenBttn, this.bluePenBttn, this.customColPenBttn };
            this.thicknessButtons = new ThicknessButtonBase[] { this.penThickness1Bttn, this.penThickness2Bttn, this.penThickness3Bttn, this.penThickness4Bttn };
            foreach (var colorButton in this.colorButtons)
            {
                colorButton.ColorSelected += this.OnColorSelected;
            }            
            foreach (var thicknessButton in this.thicknessButtons)
            {
                thicknessButton.ThicknessSelected += this.OnThicknessSelected;
            }
            // Defaults to black at the first thickness, so the flyout always opens with exactly
            // one button selected in each group.
            this.OnColorSelected(this.blackPenBttn);
            this.OnThicknessSelected(this.penThickness1Bttn);
        }

        /// <summary>
        /// When a color changes, there are several things that should happen:
        /// 1) The color that was selected to change to must be sent via the
        /// callback (handled by the base class event handler)
        /// 2) Then, unselect all the other colors
        /// 3) Then, put an extra background around the currently selected color
        /// </summary>
        /// <param name="sender">The color button that was selected.</param>
        private void OnColorSelected(ColorButtonBase sender)
        {
            // Clearing every button first keeps the selection to a single button.
            foreach (var colorButton in this.colorButtons)
            {
                colorButton.IsSelected = false;
            }

            sender.IsSelected = true;
            //pass back through to caller which will turn the current tool, color and thickness
            //into the proper drawing tool
            this.StrokeColor = sender.CurrentColor;
        }

        /// <summary>
        /// When a thickness button is selected, this gets called.  This method 
        /// 1) passes the thickness to the Strokexxx properties, storing the current thickness value for the 
        /// property, so the pen may be later updated to reflect the thickness
        /// 2) Clears the 'IsSelected' property on all buttons
        /// 3)Sets the 'IsSelected' property on just the selected button, which then applies a highlight 
        /// on the selected button.
        /// </summary>
        /// <param name="sender">The source of the <see cref="ThicknessButtonBase.ThicknessSelected" /> event.</param>
        private void OnThicknessSelected(ThicknessButtonBase sender)
        {
            foreach (var thicknessButton in this.thicknessButtons)
            {
                thicknessButton.IsSelected = false;
            }
            sender.IsSelected = true;
            this.StrokeWidth = sender.Thickness;
        }
        
        /// <summary>
        /// Gets weird, pointy point 2 (index 2) of the pointer, so that
        /// if the callee of this method places the offset at the X position 
        /// of the offset, the point of the pointer will be at the offset position. 
        /// Using a GPF point for X position of zero may cause the pointer to spill over
        /// the edge of the window on the left side - use tis method to determine how much
        /// that will happen.
        /// </summary>
        /// <returns>The offset value.</returns>
        public override double GetPointerOffset()
        {
            // For example, a pointer margin of 10 and a point 2 X of 8 give an offset of 18.
            return this.pointer.Margin.Left + this.pointer.Points[2].X;
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// This callback is invoked when the user changes the GPF pen between monochrome
        /// and multicolored, which is only possible with a GPF.
        /// </summary>
        /// <param name="newTool">
        /// The <see cref="DrawingTool"/> that the GPF is now using.
        /// </param>
        public void ChangePen(DrawingTool newTool)
        {
            // Only pen tools are matched; other tool types leave the selection as it is.
            if (newTool.Type == DrawingToolType.PEN)
            {

                if (newTool.StrokeColor == this.redPenBttn.CurrentColor)
                {
                    this.OnColorSelected(this.redPenBttn);
                    return;
                }
                if (newTool.StrokeColor == this.greenPenBttn.CurrentColor)
                {
                    this.OnColorSelected(this.greenPenBttn);
                    return;
                }
                if (newTool.StrokeColor == this.bluePenBttn.CurrentColor)
                {
                    this.OnColorSelected(this.bluePenBttn);
                    return;
                }
                // Any colour that matches none of the buttons, including the custom colour, falls
                // back to black.
                this.OnColorSelected(this.blackPenBttn);
            }

        }

        #endregion
    }
}
