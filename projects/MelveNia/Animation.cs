using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MelveNia
{
    /// <summary>
    /// The slide of the tab contents when a side button switches the tab.
    /// </summary>
    public static class Animation
    {
        private static double windowWidth = 1000;
        private static double windowHeight = 650;

        /// <summary>
        /// The window's size, set once at start; the slide starts one window width away.
        /// </summary>
        public static void setWindowBounds(double width, double height)
        {
            // Width is NaN when the window sizes to its content; the defaults are kept then.
            if (!double.IsNaN(width) && width > 0)
            {
                windowWidth = width;
            }
            if (!double.IsNaN(height) && height > 0)
            {
                windowHeight = height;
            }
        }

        /// <summary>
        /// Moves the element in horizontally: from the left if fromLeft, else from the right.
        /// </summary>
        public static void slideIn(FrameworkElement element, bool fromLeft)
        {
            TranslateTransform transform = new TranslateTransform();
            element.RenderTransform = transform;
            DoubleAnimation slide = new DoubleAnimation(fromLeft ? -windowWidth : windowWidth, 0, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            transform.BeginAnimation(TranslateTransform.XProperty, slide);
        }
    }
}
