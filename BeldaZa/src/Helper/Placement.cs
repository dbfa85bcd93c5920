using System.Windows;
using System.Xml.Serialization;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Saved bounds of one document window, and whether it was open at exit.
    /// </summary>
    public class Placement
    {
        public string Name { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Open { get; set; }

        [XmlIgnore]
        public Rect Rect => new Rect(Left, Top, Width, Height);
    }
}
