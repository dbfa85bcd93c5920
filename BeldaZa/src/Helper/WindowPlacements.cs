/*
 * Holds named window rectangles and an open flag in a list that application settings serialize as
 * XML. Names are matched case-insensitively.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace BeldaZa.Helper
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class WindowPlacements
    {
        public void Set(string name, Rect rect, bool open = false)
        {
            // Updates a matching entry in place or appends a new one. Set never creates two names
            // that differ only in case, which would make SingleOrDefault throw.
            var p = List.SingleOrDefault(x => string.Equals(x.Name, name, System.StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                List.Add(new Placement
                {
                    Name = name,
                    Top = rect.Top,
                    Left = rect.Left,
                    Width = rect.Width,
                    Height = rect.Height,
                    Open = open
                });
            }
            else
            {
                p.Top = rect.Top;
                p.Left = rect.Left;
                p.Width = rect.Width;
                p.Height = rect.Height;
                p.Open = open;
            }
        }

        public Placement Get(string name)
        {
            // Returns null when no entry has the name.
            return List.SingleOrDefault(x => string.Equals(x.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public List<Placement> List { get; set; } = new List<Placement>();
    }
}
