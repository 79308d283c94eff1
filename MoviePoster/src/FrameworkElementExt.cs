/*
 * Raises an element above its siblings in its parent Panel by giving it a ZIndex one higher than
 * the highest sibling ZIndex.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    public static class FrameworkElementExt
    {
        public static void BringToFront(this FrameworkElement element)
        {
            if (element == null)
                return;

            var panel = element.Parent as Panel;
            if (panel == null)
                return;

            // Casting to int? makes Max return null rather than throw when the element has no
            // siblings.
            var maxZ = panel.Children.OfType<UIElement>()
                .Where(x => x != element)
                .Select(x => (int?)Panel.GetZIndex(x))
                .Max();
            if (maxZ == null)
                return;

            Panel.SetZIndex(element, maxZ.Value + 1);
        }
    }
}
