/*
 * Dialog for setting, changing or removing a password. It enables and accepts OK only when the two
 * new-password boxes match ordinally and the old password passes the caller's predicate.
 */
using System;
using System.Windows;
using LorsaRix.MelveRio;

namespace BeldaZa.Dialogs
{
    public partial class SetPassword
    {
        private readonly Predicate<string> _checkPassword;
        public string OldPassword { get; private set; }
        public string NewPassword { get; private set; }

        public string Verb
        {
            get
            {
                // Both properties stay null until OK succeeds, so Verb must be read afterwards.
                // Example: an empty old password gives "set"; a non-empty old one with an empty
                // new one gives "removed".
                if (OldPassword.Length == 0) return "set";
                if (NewPassword.Length == 0) return "removed";
                return "changed";
            }
        }

        public SetPassword(Predicate<string> checkPassword)
        {
            InitializeComponent();
            _checkPassword = checkPassword;
            OkButton.IsEnabled = false;
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // The new pair is checked first, so a mismatch moves focus to npass1 even when the old
            // password is also wrong.
            if (!string.Equals(npass1.Password, npass2.Password, StringComparison.Ordinal))
            {
                Alerts.Error("Passwords not match");
                npass1.Focus();
            }
            else if (!_checkPassword(pass.Password))
            {
                Alerts.Error("Invalid password");
                pass.Focus();
            }
            else
            {
                OldPassword = pass.Password;
                NewPassword = npass1.Password;
                DialogResult = true;
                Close();
            }
        }

        private void Validate_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = string.Equals(npass1.Password, npass2.Password, StringComparison.Ordinal) &&
                                 _checkPassword(pass.Password);
        }
    }
}
