/*
 * A modal dialog for picking one list entry. The chosen item's Tag string is kept in
 * selectedValue. The submit and cancel buttons close the window with DialogResult true or false,
 * so the caller can tell which was pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for ChromeCastSelectionWindow.xaml
    /// </summary>
    public partial class ChromeCastSelectionWindow : Window
    {
        /// <summary>
        /// Starts empty and keeps the last selection even when the dialog is cancelled.
        /// </summary>
        public string selectedValue = "";
        public ChromeCastSelectionWindow()
        {
            this.InitializeComponent();
        }

        private void scanButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void chromeCastlList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each list item must be a ListBoxItem whose Tag is a string, or this cast fails.
            selectedValue = (string)((ListBoxItem)chromeCastlList.SelectedItem).Tag;
        }
    }
}
