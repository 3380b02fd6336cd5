/*
 * Replaces the mouse wheel's instant jump with an eased scroll animation, in a horizontal and a
 * vertical ScrollViewer subclass. Each subclass keeps the target offset of its last wheel step,
 * moves it by the wheel delta, clamps it to the scrollable range and animates there. The animation
 * drives an attached double property, and that property's change callback forwards each frame's
 * value to the viewer's scroll methods. Until the template's scrollbar has been found, dragging
 * the scrollbar does not update the stored target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TordaVan.ControlGraphicEffect
{
    public class HScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Target offset of the latest wheel step rather than the live offset; ScrollToHome resets
        /// it and scrollbar mouse moves resync it.
        /// </summary>
        private double _lastLocation;
        private System.Windows.Threading.DispatcherTimer _scrollTemplateTimer;

        public HScrollViewerAnimation()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // The template is not applied yet in the constructor, so this timer retries every 100
            // ms until the named scrollbar part exists.
            _scrollTemplateTimer = new System.Windows.Threading.DispatcherTimer();
            _scrollTemplateTimer.Interval = TimeSpan.FromMilliseconds(100);
            _scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            _scrollTemplateTimer.Start();
        }

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            var bar = (ScrollBar)Template.FindName("PART_HorizontalScrollBar", this);
            if (bar != null)
            {
                bar.MouseMove += horiScrollBarMouseMove;
                // Stopping and dropping the timer once the handler is attached hooks the scrollbar
                // a single time.
                _scrollTemplateTimer.Stop();
                _scrollTemplateTimer = null;
            }
        }

        private void horiScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            // Keeps the next wheel step starting from wherever the user dragged the thumb.
            _lastLocation = HorizontalOffset;
        }

        /// <summary>
        /// Declared with new, so only calls made through this type run it; clearing the animation
        /// first keeps it from driving the offset away from home.
        /// </summary>
        public new void ScrollToHome()
        {
            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);
            _lastLocation = 0;
            base.ScrollToHome();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double scrollAmount = e.Delta;
            // Wheel delta is subtracted, so with the target at 300 a delta of 120 gives 180 and a
            // delta of -120 gives 420.
            double newLocation = _lastLocation - scrollAmount * 1;

            // Asks the viewer for the previous target before animating again, so a quick second
            // wheel step continues from where the first was heading.
            ScrollToHorizontalOffset(_lastLocation);

            // Clamps to the scrollable range, e.g. 50 - 120 = -70 becomes 0.
            if (newLocation < 0)
                newLocation = 0;
            if (newLocation > ScrollableWidth)
                newLocation = ScrollableWidth;

            AnimateScroll(newLocation);

            _lastLocation = newLocation;
            // Handled stops the base ScrollViewer from applying its own wheel scroll as well.
            e.Handled = true;
        }

        private void AnimateScroll(double toValue)
        {
            // Removes any running animation so the new one does not compete with it.
            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);

            // Starts from the current offset and eases out over 400 ms, fast at first and slowing
            // into the target.
            var anim = new DoubleAnimation
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                From = HorizontalOffset,
                To = toValue,
                Duration = TimeSpan.FromMilliseconds(400)
            };

            // ScrollViewer's own offsets are read-only, so the attached property is animated and
            // its change callback does the scrolling.
            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, anim);
        }
    }

    /// <summary>
    /// The vertical twin of HScrollViewerAnimation: the wheel scrolls the vertical offset with an
    /// eased animation.
    /// </summary>
    public class ScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Same role as the horizontal class's target, for the vertical offset.
        /// </summary>
        private double _lastLocation;
        private System.Windows.Threading.DispatcherTimer _scrollTemplateTimer;

        public ScrollViewerAnimation()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            _scrollTemplateTimer = new System.Windows.Threading.DispatcherTimer();
            _scrollTemplateTimer.Interval = TimeSpan.FromMilliseconds(100);
            _scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            _scrollTemplateTimer.Start();
        }

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            var bar = (ScrollBar)Template.FindName("PART_VerticalScrollBar", this);
            if (bar != null)
            {
                bar.MouseMove += vertScrollBarMouseMove;
                _scrollTemplateTimer.Stop();
                _scrollTemplateTimer = null;
            }
        }

        private void vertScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            _lastLocation = VerticalOffset;
        }

        public new void ScrollToHome()
        {
            this.BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, null);
            _lastLocation = 0;
            base.ScrollToHome();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double scrollAmount = e.Delta;
            // Same arithmetic as the horizontal version, clamped below to ScrollableHeight.
            double newLocation = _lastLocation - scrollAmount * 1;

            ScrollToVerticalOffset(_lastLocation);

            if (newLocation < 0)
                newLocation = 0;
            if (newLocation > ScrollableHeight)
                newLocation = ScrollableHeight;

            AnimateScroll(newLocation);

            _lastLocation = newLocation;
            e.Handled = true;
        }

        private void AnimateScroll(double toValue)
        {
            this.BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, null);

            var anim = new DoubleAnimation
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                From = VerticalOffset,
                To = toValue,
                Duration = TimeSpan.FromMilliseconds(400)
            };

            this.BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, anim);
        }
    }
    public static class HScrollViewerBehavior
    {
        /// <summary>
        /// Attached double, default 0.0, that exists to be animated; setting it scrolls the element
        /// it is attached to.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(HScrollViewerBehavior),
            new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));

        public static void SetHorizontalOffset(FrameworkElement target, double value)
        {
            target.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetHorizontalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }

        /// <summary>
        /// Targets that are not a ScrollViewer fall through the as-cast and are ignored.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as ScrollViewer)?.ScrollToHorizontalOffset((double)e.NewValue);
        }
    }

    public static class ScrollViewerBehavior
    {
        /// <summary>
        /// Vertical counterpart of the horizontal attached offset.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollViewerBehavior),
                new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static void SetVerticalOffset(FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }

        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(VerticalOffsetProperty);
        }

        /// <summary>
        /// Forwards each new value to ScrollToVerticalOffset; other element types are ignored.
        /// </summary>
        private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as ScrollViewer)?.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
