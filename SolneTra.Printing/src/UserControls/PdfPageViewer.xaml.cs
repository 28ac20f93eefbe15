using System.Windows;
using System.Windows.Controls;

namespace SolneTra.Printing.UserControls
{
    /// <summary>
    /// Interaction logic for PdfPageViewer.xaml
    /// </summary>
    public partial class PdfPageViewer : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPageViewer"/> class.
        /// </summary>
        public PdfPageViewer()
        {
            InitializeComponent();
            // Makes the control itself the binding source for the layout.
            LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// Sets the canvas.
        /// </summary>
        /// <param name="c">The c.</param>
        public void SetCanvas(Canvas c)
        {
            // The host canvas holds only one page at a time.
            if (canvas.Children.Count > 0)
            {
                canvas.Children.Clear();
            }

            canvas.Children.Add(c);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            canvas.Children.Clear();
        }

        /// <summary>
        /// Zooms the canvas.
        /// </summary>
        /// <param name="percent">The percent.</param>
        public void ZoomCanvas(int percent)
        {
            // The grid is resized along with the render transform, because a RenderTransform does
            // not affect layout. Without the resize the scroll viewer would not follow the zoom.
            // For example, 150% gives a width of 1190 units.
            var num = percent / 100D;

            this.canvasGrid.Width = 793.33333333333337d * num;    // width of a4 page in device independent pixels
            this.canvasGrid.Height = 1122.6666666666667d * num;

            scaleTransform.ScaleX = num;
            scaleTransform.ScaleY = num;
        }
    }
}
