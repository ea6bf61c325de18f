using System.Windows;

namespace DalraNo.Helpers.Password
{
    /// <summary>
    /// Asks for the password; DialogResult is true when confirmed with OK.
    /// </summary>
    public partial class PasswordDialog : Window
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        public string SecretPassword => passwordbox.Password;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
