/*
 * Hosts the input settings page: it binds the page to a new InputPageViewModel and filters typed
 * text so digit-only fields reject other characters.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using DalraNo.Models;
using DalraNo.ViewModels;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalraNo.Pages
{
    /// <summary>
    /// Interaction logic for InputPage.xaml
    /// </summary>
    public partial class InputPage : Page
    {
        /// <summary>
        /// Matches any run of one or more non-digit characters.
        /// </summary>
        private readonly Regex _numberValidationRegex = new Regex("[^0-9]+");

        public InputPage()
        {
            InitializeComponent();
            this.DataContext = new InputPageViewModel();
        }

        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text. For example, "7" does not match and
            // is kept, while "-" or "a" matches and is blocked.
            e.Handled = _numberValidationRegex.IsMatch(e.Text);
        }
    }
}
