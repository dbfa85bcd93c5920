/*
 * Category records: Category points to its class through ClassId, while CategoryView carries the
 * class as a Class string.
 */
namespace AlviMex
{
    public class Category
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long ClassId { get; set; }

        public string Comment { get; set; }
    }

    public class CategoryView
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Class { get; set; }

        public string Comment { get; set; }
    }
}
