/*
 * Loads each SVG group element from an XML file as one glyph, in document order, and maps
 * characters to glyphs by character code.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    class SvgFont
    {
        private List<Svg> letters;

        public SvgFont(string filename)
        {
            letters = new List<Svg>();
            XDocument data = XDocument.Load(filename);
            XName svgname = data.Root.Name.Namespace + "g";

            IEnumerable<XElement> svgs = data.Descendants(svgname);
            foreach (XElement e in svgs)
            {
                letters.Add(new Svg(e));
            }
        }

        public Svg GetLetter(char c)
        {
            int code = c;
            // Only codes 33 to 125 have glyphs, with '!' at index 0. A space and all other
            // characters give null.
            if (code < 33 || code > 125) return null;
            return letters[code - 33];
        }
    }
}
