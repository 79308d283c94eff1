/*
 * Reads a card layout from an XML file and an optional placeholder CSV beside it, fills the
 * placeholders of each box with values taken from a PosterDisplayObject, and draws the result onto
 * a bitmap. It also empties a temp folder. The usual path is importExsistingLayout, then
 * bindFields, then createTicket. Because bindFields returns a new layout, one imported layout can
 * be bound again for each poster.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using MoviePosterCommon;

namespace TicketPrinter
{
    public class Settings
    {
    }

    /// <summary>One text or image box of a layout, in pixels.</summary>
    public class LayoutElement
    {
        /// <summary>
        /// True when the XML element was named "image". Content is then a file path drawn scaled
        /// into bounds; otherwise it is text drawn with font, size and color.
        /// </summary>
        public bool isImage;
        public string content;
        public Rectangle bounds;
        public string font = "Arial";
        /// <summary>
        /// Em size for the drawing Font, which is in points by default.
        /// </summary>
        public float size = 24;
        public Color color = Color.White;
    }

    /// <summary>
    /// A card layout: its size, background and boxes, read from a template's layout.xml, with the
    /// placeholders of its custombindings.csv ("{placeholder},posterfield" per line).
    /// </summary>
    public class TicketLayout
    {
        public int width;
        public int height;
        public Color background = Color.Black;
        public List<LayoutElement> elements = new List<LayoutElement>();
        /// <summary>
        /// Key is the placeholder exactly as written in element text; value is the name of a
        /// PosterDisplayObject field or property.
        /// </summary>
        public Dictionary<string, string> bindings = new Dictionary<string, string>();
    }

    public static class TicketGenerator
    {
        /// <summary>
        /// width and height are required: a missing attribute gives "" and int.Parse throws, as it
        /// does for any element lacking x, y, width or height. Child elements keep document order,
        /// which becomes drawing order, and any element name other than "image" is text.
        /// </summary>
        public static TicketLayout importExsistingLayout(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            TicketLayout layout = new TicketLayout();
            layout.width = int.Parse(root.GetAttribute("width"));
            layout.height = int.Parse(root.GetAttribute("height"));
            if (root.HasAttribute("background"))
                layout.background = ColorTranslator.FromHtml(root.GetAttribute("background"));
            foreach (XmlElement node in root.ChildNodes.OfType<XmlElement>())
            {
                LayoutElement element = new LayoutElement();
                element.isImage = node.Name == "image";
                element.content = node.InnerText;
                element.bounds = new Rectangle(int.Parse(node.GetAttribute("x")), int.Parse(node.GetAttribute("y")), int.Parse(node.GetAttribute("width")), int.Parse(node.GetAttribute("height")));
                if (node.HasAttribute("font")) element.font = node.GetAttribute("font");
                // Invariant culture makes "12.5" parse the same whatever the machine's locale.
                if (node.HasAttribute("size")) element.size = float.Parse(node.GetAttribute("size"), System.Globalization.CultureInfo.InvariantCulture);
                if (node.HasAttribute("color")) element.color = ColorTranslator.FromHtml(node.GetAttribute("color"));
                layout.elements.Add(element);
            }
            // The CSV is looked up next to the layout file; when it is absent, the layout has no
            // bindings and its text stays as written.
            string bindingsfile = Path.Combine(Path.GetDirectoryName(file), "custombindings.csv");
            if (File.Exists(bindingsfile))
            {
                foreach (string line in File.ReadAllLines(bindingsfile))
                {
                    string[] parts = line.Split(',');
                    // Lines that do not split into exactly two parts are skipped, so
                    // "{title},Title" is kept but "{a},b,c" is dropped; a repeated key keeps its
                    // last value.
                    if (parts.Length == 2)
                        layout.bindings[parts[0].Trim()] = parts[1].Trim();
                }
            }
            return layout;
        }

        /// <summary>Returns a copy of the layout whose placeholders hold the poster's values.</summary>
        public static TicketLayout bindFields(TicketLayout layout, PosterDisplayObject title, DateTime showtime, Settings settings, List<string> seats)
        {
            // The bindings dictionary is shared with the source layout, not copied.
            TicketLayout bound = new TicketLayout { width = layout.width, height = layout.height, background = layout.background, bindings = layout.bindings };
            foreach (LayoutElement element in layout.elements)
            {
                string content = element.content;
                foreach (KeyValuePair<string, string> binding in layout.bindings)
                {
                    if (content.Contains(binding.Key))
                        content = content.Replace(binding.Key, valueOf(title, binding.Value));
                }
                // Each element is copied rather than edited, so the source layout keeps its
                // placeholders.
                bound.elements.Add(new LayoutElement { isImage = element.isImage, content = content, bounds = element.bounds, font = element.font, size = element.size, color = element.color });
            }
            return bound;
        }

        /// <summary>
        /// Looks for a public instance field first, then a property, ignoring case. A name matching
        /// neither, or a null value, gives "".
        /// </summary>
        private static string valueOf(PosterDisplayObject title, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            FieldInfo field = typeof(PosterDisplayObject).GetField(name, flags);
            object value = field != null ? field.GetValue(title) : typeof(PosterDisplayObject).GetProperty(name, flags)?.GetValue(title);
            return value == null ? "" : value.ToString();
        }

        /// <summary>Draws the bound layout onto an image of the layout's size.</summary>
        public static Image createTicket(TicketLayout layout, int copies, List<int> seats)
        {
            Bitmap ticket = new Bitmap(layout.width, layout.height);
            using (Graphics g = Graphics.FromImage(ticket))
            {
                // Clearing comes first, and elements are drawn in list order, so later ones paint
                // over earlier ones.
                g.Clear(layout.background);
                foreach (LayoutElement element in layout.elements)
                {
                    if (element.isImage)
                    {
                        // A missing image file is skipped without error.
                        if (File.Exists(element.content))
                        {
                            // Disposing the image right after drawing releases the file.
                            using (Image picture = Image.FromFile(element.content))
                                g.DrawImage(picture, element.bounds);
                        }
                    }
                    else
                    {
                        using (Font font = new Font(element.font, element.size))
                        using (Brush brush = new SolidBrush(element.color))
                            g.DrawString(element.content, font, brush, element.bounds);
                    }
                }
            }
            // The caller owns the bitmap and must dispose it.
            return ticket;
        }

        /// <summary>Removes everything under the temp folder the templates were extracted into.</summary>
        public static void clearTempFiles(string folder)
        {
            // Subfolders go recursively, then files. Each failure, such as a file still in use, is
            // ignored and the rest continue; the folder itself stays.
            foreach (string dir in Directory.GetDirectories(folder))
            {
                try { Directory.Delete(dir, true); } catch { }
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                try { File.Delete(file); } catch { }
            }
        }
    }
}
