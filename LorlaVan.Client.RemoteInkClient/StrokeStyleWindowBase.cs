using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Timers;
using System.ComponentModel;
using System.Threading;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    //Parent class of the stroke style flyout windows

    /// <summary>
    /// Base for stroke style flyout windows
    /// </summary>
    internal abstract class StrokeStyleWindowBase : Window
    {
        public delegate void OnPenStyleChangedEventHandler(Color? color, int width);
        public event OnPenStyleChangedEventHandler OnPenStyleChanged;

        /// <summary>
        /// The default is 5 seconds; Show(ms) replaces it only when ms is positive.
        /// </summary>
        private double duration = 5000; //ms
        private System.Timers.Timer autoHideTimer;
        private Color? strokeColor = null;
        private int strokeWidth;
        //Get the offset of the pointer of the window from its left edge,
        //used to align the pointer with the point the window is placed at
        public abstract double GetPointerOffset();

        protected StrokeStyleWindowBase()
        {

        }

        public int StrokeWidth
        {
            get
            {
                return strokeWidth;
            }
            // Any style change restarts the auto-hide countdown and passes both the current color
            // and the width to listeners.
            protected set
            {
                strokeWidth = value;
                ResetAutoTimer();

                if (OnPenStyleChanged != null)
                {
                    OnPenStyleChanged(strokeColor, strokeWidth);
                }
            }
        }

        public Color? StrokeColor
        {
            get
            {
                return strokeColor;
            }
            protected set
            {
                strokeColor = value;
                ResetAutoTimer();

                if (OnPenStyleChanged != null)
                {
                    OnPenStyleChanged(strokeColor, strokeWidth);
                }
            }
        }

        /// <summary>
        /// Show the window, overriden to kick off the auto-hide timer
        /// </summary>
        public void Show(double ms)
        {
            if (ms > 0)
            {
                duration = ms;
            }
            StopAutoHideTimer();

            Show();

            ResetAutoTimer();
        }

        /// <summary>
        /// Stops the timer so it cannot fire against a window that is closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            StopAutoHideTimer();
            base.OnClosing(e);
        }

        /// <summary>
        /// Stop the existing auto-hide timer
        /// </summary>
        public void StopAutoHideTimer()
        {
            if (autoHideTimer != null)
            {
                autoHideTimer.Stop();
                autoHideTimer.Elapsed -= AutoHideTimer_Elapsed;
                autoHideTimer.Dispose();
                autoHideTimer = null;
            }
        }

        /// <summary>
        /// Stop the auto-hide timer and create a new one
        /// </summary>
        public void ResetAutoTimer()
        {
            if (autoHideTimer != null)
            {
                StopAutoHideTimer();
            }

            autoHideTimer = new System.Timers.Timer(duration);
            autoHideTimer.AutoReset = false;
            autoHideTimer.Elapsed += AutoHideTimer_Elapsed;
            autoHideTimer.Start();
        }

        /// <summary>
        /// System.Timers fires on a thread-pool thread, so the window is hidden through its
        /// Dispatcher.
        /// </summary>
        private void AutoHideTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Action act = () =>
                             {
                                 this.Visibility = Visibility.Collapsed;
                             };

            if (this.Dispatcher.CheckAccess())
            {
                act();
            }
            else
            {
                this.Dispatcher.Invoke(act);
            }
        }

        //Position the window below or above the given points
        public void PositionBelowOrAbove(Point bottomPoint, Point topPoint)
        {
            // The screen is picked from the bottom point; when the flyout does not fit below it,
            // it is placed above the top point instead, flipped so the pointer faces upward.
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)bottomPoint.X, (int)bottomPoint.Y));

            // Compare the distance between the point and the bottom of the Screen VS the height 
            // of the window...
            if ((screen.WorkingArea.Bottom - bottomPoint.Y) >= this.Height)
            {
                UnFlip();
                Left = bottomPoint.X - GetPointerOffset();
                Top = bottomPoint.Y;
            }
            else //...if it doesn't fit we flip placement to upwards direction.
            {
                Flip();
                Left = topPoint.X - GetPointerOffset();
                // When flipped, the window's bottom edge sits on topPoint.
                Top = topPoint.Y - this.Height;
            }
        }

        /// <summary>
        /// Apply a vertical flip to the chrome and the content
        /// </summary>
        protected void Flip()
        {
            ScaleTransform flipTrans = new ScaleTransform();
            flipTrans.ScaleY = -1;
            ApplyFlip(flipTrans);
        }

        /// <summary>
        /// Remove the vertical flip from the chrome and the content
        /// </summary>
        protected void UnFlip()
        {
            ScaleTransform flipTrans = new ScaleTransform();
            flipTrans.ScaleY = 1;
            ApplyFlip(flipTrans);
        }

        /// <summary>
        /// Both named elements have to exist; when either is missing the flip is skipped and a log
        /// entry is written.
        /// </summary>
        private void ApplyFlip(ScaleTransform flipTrans)
        {
            if (LogicalTreeHelper.FindLogicalNode(this, "FlyoutChrome") is UIElement chrome)
            {
                if (LogicalTreeHelper.FindLogicalNode(chrome, "FlyoutContent") is UIElement content)
                {
                    // The origin is relative, so (0.5, 0.5) flips each element about its own
                    // center and it stays in place.
                    Point center = new Point(0.5, 0.5);
                    chrome.RenderTransform = flipTrans;
                    chrome.RenderTransformOrigin = center;
                    // The content is flipped a second time inside the flipped chrome, so the
                    // buttons end up upright while the outer frame is mirrored.
                    content.RenderTransform = flipTrans;
                    content.RenderTransformOrigin = center;
                }
                else
                {
                    Logger.Instance.Log("Flyout instance is missing FlyoutContent element", MessageSeverity.Debug);
                }
            }
            else
            {
                Logger.Instance.Log("Flyout instance is missing FlyoutChrome element", MessageSeverity.Debug);
            }
        }
    }
}
