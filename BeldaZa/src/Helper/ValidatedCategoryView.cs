using AlviMex;
using LorsaRix.JalreZoWpfLib;
using System.ComponentModel.DataAnnotations;

namespace BeldaZa.Helper
{
    public class ValidatedCategoryView : ValidatedObject
    {
        [Required, MinLength(1)] public string Name { get => Get(""); set => Set(value); }
        [Required, MinLength(1)] public string Class { get => Get(""); set => Set(value); }

        /// <summary>
        /// The default 0 is kept unless an Id is assigned.
        /// </summary>
        public long Id { get => Get(0L); set => Set(value); }
        public string Comment { get => Get(""); set => Set(value); }

        #region Operators
        /// <summary>
        /// Copies every field into a new CategoryView.
        /// </summary>
        public static implicit operator CategoryView(ValidatedCategoryView v) => new CategoryView() { Id = v.Id, Name = v.Name, Class = v.Class, Comment = v.Comment };
        #endregion
    }
}
