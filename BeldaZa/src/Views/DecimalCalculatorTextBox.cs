/*
 * Keeps a decimal Value in step with the typed text. Every text change only rechecks IsValid.
 * Enter or losing focus runs Evaluate, which rounds the result into Value and rewrites Text
 * through ShowValue. A bound Value that changes also reaches ShowValue through the property
 * callback. The _evaluating flag, set only inside ShowValue, stops the control's own Text write
 * from rechecking. Dispose detaches the three handlers attached in the constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BeldaZa.Helper;

namespace BeldaZa.Views
{
    /// <summary>
    /// A text box for amounts that evaluates simple arithmetic (e.g. "12.5*3+4") on Enter or on
    /// leaving it, and keeps the result, rounded to DecimalPlaces, in Value. IsValid tells whether
    /// the text is a number or expression.
    /// </summary>
    public class DecimalCalculatorTextBox : TextBox, IDisposable
    {
        /// <summary>
        /// When true the numpad decimal key always types the culture's decimal separator.
        /// </summary>
        public static bool UseSpecialTreatment { get; set; }

        /// <summary>
        /// Binds two-way by default, so the rounded result flows back to the source. The callback
        /// runs only when the value really changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(DecimalCalculatorTextBox),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DecimalCalculatorTextBox)d).ShowValue()));

        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(DecimalCalculatorTextBox),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// With the default of 2, "10/3" is stored as 3.33.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(nameof(DecimalPlaces), typeof(int), typeof(DecimalCalculatorTextBox),
            new FrameworkPropertyMetadata(2));

        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public bool IsValid { get => (bool)GetValue(IsValidProperty); set => SetValue(IsValidProperty, value); }

        public int DecimalPlaces { get => (int)GetValue(DecimalPlacesProperty); set => SetValue(DecimalPlacesProperty, value); }

        private bool _evaluating;

        public DecimalCalculatorTextBox()
        {
            HorizontalContentAlignment = HorizontalAlignment.Right;
            // Matches Value's default of 0.
            Text = "0";
            PreviewKeyDown += OnPreviewKeyDown;
            LostKeyboardFocus += OnLostKeyboardFocus;
            TextChanged += OnTextChanged;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key is not marked handled, so the TextBox still sees Enter.
                Evaluate();
            }
            else if (e.Key == Key.Decimal && UseSpecialTreatment)
            {
                // Replaces the selection with the separator and puts the caret after it. Handled
                // stops the key's own character from being typed.
                SelectedText = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                SelectionLength = 0;
                SelectionStart += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length;
                e.Handled = true;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => Evaluate();

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Invalid text only sets the flag; Value keeps its last good number until Evaluate
            // succeeds.
            if (!_evaluating)
                IsValid = Evaluator.TryEvaluate(Text, out _);
        }

        /// <summary>
        /// Computes the text into Value and shows the result; invalid text is kept and marked.
        /// </summary>
        public void Evaluate()
        {
            IsValid = Evaluator.TryEvaluate(Text, out decimal v);
            if (IsValid)
            {
                // AwayFromZero turns 2.345 into 2.35 at two places, where banker's rounding would
                // give 2.34.
                Value = Math.Round(v, DecimalPlaces, MidpointRounding.AwayFromZero);
                // Needed even when Value did not change: with Value already 2, typing "1+1" fires
                // no callback, and only this call replaces the text with the result.
                ShowValue();
            }
        }

        private void ShowValue()
        {
            _evaluating = true;
            // Invariant culture, so the shown separator is '.' whatever the numpad key types.
            Text = Value.ToString(CultureInfo.InvariantCulture);
            _evaluating = false;
        }

        public void Dispose()
        {
            PreviewKeyDown -= OnPreviewKeyDown;
            LostKeyboardFocus -= OnLostKeyboardFocus;
            TextChanged -= OnTextChanged;
        }
    }
}
