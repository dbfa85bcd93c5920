using AlviMex;
using LorsaRix.JalreZoWpfLib;
using System.ComponentModel.DataAnnotations;

namespace BeldaZa.Helper
{
    public class ValidatedClassView : ValidatedObject
    {
        /// <summary>
        /// Required also rejects an empty name.
        /// </summary>
        [Required, MinLength(1)] public string Name { get => Get(""); set => Set(value); }

        public long Id { get => Get(0L); set => Set(value); }
        public string Comment { get => Get(""); set => Set(value); }

        #region Operators
        /// <summary>
        /// Copies Id, Name and Comment into a new ClassView.
        /// </summary>
        public static implicit operator ClassView(ValidatedClassView v) => new ClassView() { Id = v.Id, Name = v.Name, Comment = v.Comment };
        #endregion
    }
}
