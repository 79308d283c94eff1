// Stand-in for the DotNetProjects.Input.Toolkit Rating control: a plain WPF control with the members the
// poster screens set.
namespace System.Windows.Controls
{
    public class Rating : Control
    {
        public int ItemCount { get; set; }
        public bool IsReadOnly { get; set; }
        public double Value { get; set; }
    }
}
