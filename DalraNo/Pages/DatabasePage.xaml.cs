/*
 * Binds this page to a new DatabasePageViewModel and supplies a text-input handler that blocks
 * typed text containing any non-digit character.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalraNo.ViewModels;

namespace DalraNo.Pages
{
    public partial class DatabasePage : Page
    {
        private readonly Regex _numberValidationRegex = new("[^0-9]+");
        
        public DatabasePage()
        {
            InitializeComponent();
            DataContext = new DatabasePageViewModel();
        }

        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the input: "7" passes, while "7a" matches on "a" and
            // is rejected whole.
            e.Handled = _numberValidationRegex.IsMatch(e.Text);
        }
    }
}
