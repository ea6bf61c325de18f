/*
 * Binds this page to a new GndPageViewModel and supplies a handler that refuses typed text
 * containing a non-digit character.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalraNo.ViewModels;

namespace DalraNo.Pages
{
    public partial class GndPage : Page
    {
        private readonly Regex? _numberValidationRegex = new Regex("[^0-9]+");

        public GndPage()
        {
            InitializeComponent();
            DataContext = new GndPageViewModel();
        }
        
        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            // If the regex is null, all input goes through; otherwise text with any character
            // outside 0 to 9 is marked handled and dropped.
            e.Handled = _numberValidationRegex is not null && _numberValidationRegex.IsMatch(e.Text);
        }
    }
}
