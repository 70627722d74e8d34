using System.Windows;
using System.Windows.Controls;

namespace MelveNia
{
    /// <summary>
    /// The tab control of the window has no visible headers: the buttons on the left switch the tabs.
    /// </summary>
    public static class Universal
    {
        /// <summary>
        /// Hides the headers of all tabs; the selected tab's content stays shown.
        /// </summary>
        public static void hideTabItems(TabControl tabControl)
        {
            // The sliding contents (showTab) are drawn only inside the tab control.
            tabControl.ClipToBounds = true;
            foreach (object item in tabControl.Items)
            {
                TabItem tabItem = item as TabItem;
                if (tabItem != null)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Selects the tab and slides its content in: from the left when the tab shown so far lies
        /// further right (fromLeft), else from the right.
        /// </summary>
        public static void showTab(TabControl tabControl, TabItem tabItem, Grid grid, bool fromLeft)
        {
            tabControl.SelectedItem = tabItem;
            Animation.slideIn(grid, fromLeft);
        }
    }
}
