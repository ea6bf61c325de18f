/*
 * Hosts the output settings page: it binds a new OutputPageViewModel, filters typed text down to
 * digits, and keeps exactly one of two settings groups, TCP or serial port, editable according to
 * the chosen radio button.
 */
using Newtonsoft.Json;
using DalraNo.Models;
using DalraNo.ViewModels;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace DalraNo.Pages
{
    /// <summary>
    /// Interaction logic for OutputPage.xaml
    /// </summary>
    public partial class OutputPage : Page
    {
        /// <summary>
        /// Matches any non-digit character, so a typed "5" passes while "." or "x" is rejected.
        /// </summary>
        private readonly Regex _numberValidationRegex = new Regex("[^0-9]+");

        public OutputPage()
        {
            InitializeComponent();
            this.DataContext = new OutputPageViewModel();
        }

        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            e.Handled = _numberValidationRegex.IsMatch(e.Text);
        }


        /// <summary>
        /// The TCP button is checked first, so it wins if both read as checked. If neither is
        /// checked, both groups keep their current enabled state.
        /// </summary>
        private void RadioButton_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (tcpradiobutton.IsChecked == true)
            {
                tcpsettings.IsEnabled = true;
                serialportsettings.IsEnabled = false;
            }
            else if (spradiobutton.IsChecked == true)
            {
                tcpsettings.IsEnabled = false;
                serialportsettings.IsEnabled = true;
            }
        }
    }
}
