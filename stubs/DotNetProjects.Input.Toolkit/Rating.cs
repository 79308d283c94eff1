// Stand-in for the DotNetProjects.Input.Toolkit Rating control: a plain WPF control with the members the
// poster screens set. It shows Value (the share of the stars filled, 0 to 1) as ItemCount stars in
// text, drawn in the control's Foreground; five stars unless ItemCount is set.
namespace System.Windows.Controls
{
    public class Rating : ContentControl
    {
        private int itemCount = 5;
        private double value;

        public Rating()
        {
            show();
        }

        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; show(); }
        }

        public bool IsReadOnly { get; set; }

        public double Value
        {
            get { return value; }
            set { this.value = value; show(); }
        }

        private void show()
        {
            int filled = (int)Math.Round(Math.Max(0, Math.Min(1, value)) * itemCount);
            Content = new string('\u2605', filled) + new string('\u2606', Math.Max(0, itemCount - filled));
        }
    }
}
