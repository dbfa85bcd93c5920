/*
 * One item row: its two names, the category it belongs to and a comment.
 */
namespace AlviMex
{
    public class Item
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string NameR { get; set; }
        public long CategoryId { get; set; }
        public string Comment { get; set; }
    }
}
