using AlviMex;
using LorsaRix.JalreZoWpfLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Edit form for an account. The attributes are checked here only; the AccountView produced by
    /// the conversion carries the values without them.
    /// </summary>
    public class ValidatedAccountView : ValidatedObject
    {
        [Required, MinLength(1)] public string Name { get => Get(""); set => Set(value); }
        [Required, MinLength(1)] public string Currency { get => Get(""); set => Set(value); }
        /// <summary>
        /// Allowed range is 0 to 10; the default is 2.
        /// </summary>
        [Required, Range(0, 10)] public int Decimals { get => Get(2); set => Set(value); }
        [Required] public DateTime Date { get => Get(DateTime.Now); set => Set(value); }

        public long Id { get => Get(0L); set => Set(value); }
        /// <summary>
        /// Null is stored as "", so Location is never null.
        /// </summary>
        public string Location { get => Get(""); set => Set(value ?? ""); }
        public string Comment { get => Get(""); set => Set(value); }
        public bool IsActive { get => Get(true); set => Set(value); }
        public bool IsDefault { get => Get(false); set => Set(value); }

        #region Operators
        public static implicit operator AccountView(ValidatedAccountView v) => new AccountView() { Id = v.Id, Name = v.Name, Location = v.Location, Currency = v.Currency, Comment = v.Comment, Decimals = v.Decimals, Date = v.Date, IsActive = v.IsActive, IsDefault = v.IsDefault };
        #endregion
    }
}
