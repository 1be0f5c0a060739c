using System.Collections;
using System.Collections.Generic;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// A built-in theme: the styles that ship in one folder of the themes directory, which carry
    /// its NMThemeID. Applied to a map, its background styles go to the map and its shape styles
    /// to every branch of it.
    /// </summary>
    public class Theme : IApplyable
    {
        private readonly List<Style> _styles = new List<Style>();

        public Theme(string themeID, string name)
        {
            NMThemeID = themeID;
            Name = name;
        }

        public string NMThemeID { get; private set; }

        public string Name { get; private set; }

        public List<Style> Styles
        {
            get { return _styles; }
        }

        public override string ToString()
        {
            return Name;
        }

        public void ApplyStyle(IEnumerable objects)
        {
            List<object> targets = new List<object>();
            foreach (object o in objects)
            {
                targets.Add(o);
                if (o is NMMap)
                    targets.AddRange(((NMMap)o).AllBranches());
            }
            foreach (IApplyable style in Styles)
                style.ApplyStyle(targets);
        }
    }
}
