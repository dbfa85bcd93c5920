/*
 * Item row for display, with category and class given by name instead of by id.
 */
namespace AlviMex
{
    public class ItemView
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Class { get; set; }
        public string Comment { get; set; }
    }
}
