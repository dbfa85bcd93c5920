/*
 * Date-window choices for filtering a list, including all entries and a custom range.
 */
namespace BeldaZa.ViewModels
{
    enum ListFilterMode
    {
        All,
        LastNYears,
        Last12Month,
        ThisYear,
        LastMonth,
        ThisMonth,
        Custom
    }
}
