using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using LorsaRix.MelveRio;

namespace LorsaRix.JalreZoWpfLib
{
    /// <summary>
    /// Observable object whose properties are checked against their DataAnnotations attributes
    /// ([Required], [MinLength], [Range] ...) on every Set. The errors are reported through
    /// INotifyDataErrorInfo, so bound grids and inputs show them.
    /// </summary>
    public class ValidatedObject : ObservableObject, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return errors.Values.SelectMany(x => x).ToList();
            return errors.TryGetValue(propertyName, out var e) ? e : new List<string>();
        }

        /// <summary>
        /// Creates an object filled from values (keys = property names). initiallyValid = true
        /// starts it without errors shown (rows loaded from the database); otherwise every property
        /// is validated.
        /// </summary>
        public static T Create<T>(Dictionary<string, object> values, bool initiallyValid) where T : ValidatedObject, new()
        {
            T o = Create<T>(values);
            if (initiallyValid)
                o.errors.Clear();
            else
                o.ValidateObject(true);
            return o;
        }

        /// <summary>
        /// Stores the value, notifies and validates the property when it changed.
        /// </summary>
        protected bool Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (!base.Set(value, null, propertyName))
                return false;
            ValidateProperty(propertyName, value, true);
            return true;
        }

        /// <summary>
        /// Validates every property that carries validation attributes.
        /// </summary>
        public void ValidateObject(bool notify)
        {
            foreach (var p in GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(ValidationAttribute), true).Any()))
                ValidateProperty(p.Name, p.GetValue(this), notify);
            if (notify)
                NotifyPropertyChanged(nameof(HasErrors));
        }

        private void ValidateProperty(string propertyName, object value, bool notify)
        {
            var results = new List<ValidationResult>();
            bool hadErrors = HasErrors;
            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
                errors.Remove(propertyName);
            else
                errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
            if (notify)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                if (hadErrors != HasErrors)
                    NotifyPropertyChanged(nameof(HasErrors));
            }
        }
    }
}
