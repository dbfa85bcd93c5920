/*
 * Class records, stored and for display, each with an id, a name and a comment.
 */
namespace AlviMex
{
    public class Class
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }
    }

    public class ClassView
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }
    }
}
