/*
 * Holds a calendar's identity and descriptive details as plain settable string properties, with no
 * validation or defaults.
 */
namespace LorsaRix.JalreZoCloudServices
{
    public class CommonCalendar
    {
        public string Id { get;  set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Kind { get; set; }
        public string Location { get; set; }
        public string TimeZone { get; set; }
    }
}
