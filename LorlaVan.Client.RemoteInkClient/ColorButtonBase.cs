/*
 * Button base that holds a color and a selected flag as dependency properties and raises
 * ColorSelected when clicked. A change to CurrentColor also raises PropertyChanged for the
 * computed CurrentBrush and IsWhite, so bindings on them refresh. Subclasses can override OnClick
 * and call OnCompletedClick themselves to delay or skip the selection.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Effects;

namespace LorlaVan.Client.RemoteInkClient
{
    //Base class for color selection buttons
    internal class ColorButtonBase : Button, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with no metadata, so the default is false and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached(
            "IsSelected",
            typeof(bool),
            typeof(ColorButtonBase));


        /// <summary>
        /// The change callback is what drives the CurrentBrush and IsWhite notifications.
        /// </summary>
        public static readonly DependencyProperty CurrentColorProperty = DependencyProperty.RegisterAttached(
            "CurrentColor",
            typeof(Color),
            typeof(ColorButtonBase),
            new FrameworkPropertyMetadata(OnCurrentColorChanged));
        #endregion

        #region events

        public event ColorSelectedHandler ColorSelected;
        public delegate void ColorSelectedHandler(ColorButtonBase sender);

        #endregion

        #region IsSelected property
        //Is this button selected?
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        #endregion

        #region CurrentColor property
        //Current Color that this button depicts
        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }

        public Brush CurrentBrush
        {
            // A new brush is built on each read from the current color, so it is never stale but
            // is not shared between reads.
            get { return new SolidColorBrush(CurrentColor); }
        }

        //True for white or clear colors
        public bool IsWhite
        {
            get
            {
                var color = CurrentColor;
                // Color equality compares all four channels, so only exact opaque white or exact
                // Colors.Transparent count; white at 50% alpha does not.
                return (color.Equals(Colors.White) || CurrentColor.Equals(Colors.Transparent));
            }
        }

        private static void OnCurrentColorChanged(
        DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ColorButtonBase cb = source as ColorButtonBase;
            if (cb != null)
            {
                // Both properties are computed from CurrentColor and have no change events of
                // their own, so they are raised here.
                cb.OnPropertyChanged(@"CurrentBrush");
                cb.OnPropertyChanged(@"IsWhite");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        //Invoked when this color is selected
        protected void OnCompletedClick()
        {
            if (ColorSelected != null)
            {
                ColorSelected(this);
            }
        }

        protected override void OnClick()
        {
            // The base raises Click and any command first, then listeners get ColorSelected.
            base.OnClick();
            OnCompletedClick();
        }
    }
}
