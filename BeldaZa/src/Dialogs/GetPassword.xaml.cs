/*
 * Password prompt that only accepts input the caller's predicate approves. OK stays disabled until
 * a change passes the check, and ok_Click checks again before storing Password and closing with
 * DialogResult true.
 */
using System;
using System.Windows;

namespace BeldaZa.Dialogs
{
    public partial class GetPassword
    {
        private readonly Predicate<string> _checkPassword;
        public string Password { get; private set; }

        public GetPassword(Predicate<string> checkPassword)
        {
            InitializeComponent();
            _checkPassword = checkPassword;
            OkButton.IsEnabled = false;
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (_checkPassword(pass.Password))
            {
                Password = pass.Password;
                DialogResult = true;
                Close();
            }
        }

        private void Pass_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = _checkPassword(pass.Password);
        }
    }
}
