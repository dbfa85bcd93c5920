/*
 * Three priority levels whose numbers rise with importance.
 */
namespace LorsaRix.JalreZoCloudServices {
    public enum Importance {
        /// <summary>
        /// Zero, so an unset Importance defaults to Low.
        /// </summary>
        Low = 0,
        Normal = 1,
        High = 2,
    };
}
