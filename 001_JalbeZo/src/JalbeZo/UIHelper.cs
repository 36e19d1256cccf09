using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalbeZo
{
    /// <summary>
    /// The tabs' "working" message over their grid, and opening an output folder.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Puts a label with the text in the middle of the grid, across all its rows and columns,
        /// and lets the dispatcher render it before the long job that follows runs.
        /// </summary>
        public static Label CreateCenteredLabel(Grid grid, string text, Dispatcher dispatcher)
        {
            Label label = new Label
            {
                Content = text,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRowSpan(label, System.Math.Max(1, grid.RowDefinitions.Count));
            Grid.SetColumnSpan(label, System.Math.Max(1, grid.ColumnDefinitions.Count));
            grid.Children.Add(label);
            dispatcher.Invoke(DispatcherPriority.Render, new System.Action(() => { }));
            return label;
        }

        /// <summary>
        /// Takes the label made by CreateCenteredLabel off its grid.
        /// </summary>
        public static void HideProcessing(Label label)
        {
            (label.Parent as Panel)?.Children.Remove(label);
        }

        /// <summary>
        /// Opens the folder in the system's file browser.
        /// </summary>
        public static void OpenFolder(string folderPath)
        {
            Process.Start(folderPath);
        }
    }
}
