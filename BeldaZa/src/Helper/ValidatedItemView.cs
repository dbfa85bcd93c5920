using AlviMex;
using LorsaRix.JalreZoWpfLib;
using System.ComponentModel.DataAnnotations;

namespace BeldaZa.Helper
{
    public class ValidatedItemView : ValidatedObject
    {
        [Required, MinLength(1)] public string Name { get => Get(""); set => Set(value); }
        /// <summary>
        /// Category is required but Class is not, so an item may have an empty Class.
        /// </summary>
        [Required, MinLength(1)] public string Category { get => Get(""); set => Set(value); }

        public long Id { get => Get(0L); set => Set(value); }
        public string Class { get => Get(""); set => Set(value); }
        public string Comment { get => Get(""); set => Set(value); }

        #region Operators
        /// <summary>
        /// Copies every field into a new ItemView.
        /// </summary>
        public static implicit operator ItemView(ValidatedItemView v) => new ItemView() { Id = v.Id, Name = v.Name, Category = v.Category, Class = v.Class, Comment = v.Comment };
        #endregion
    }
}
