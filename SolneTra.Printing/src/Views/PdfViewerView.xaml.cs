/*
 * Code-behind for the document viewer window. When the window loads, it shrinks the window to the
 * screen's working height if needed. It then takes the document from a PdfViewerViewModel data
 * context, renders it for screen and shows page 1. The buttons page through the rendered pages,
 * step through fixed zoom levels, print the pages as XPS to a chosen printer, or save to PDF.
 * Every handler after loading uses printSinglePageDocument, which is set only when the load finds
 * such a view model.
 */
using System.Collections.Generic;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Printing.Helpers;
using SolneTra.Printing.Interfaces;
using SolneTra.Printing.ViewModels;

namespace SolneTra.Printing.Views
{
    /// <summary>
    /// Interaction logic for PdfViewerView.xaml
    /// </summary>
    public partial class PdfViewerView
    {
        private IPrintDocument printSinglePageDocument;
        /// <summary>
        /// Zoom steps in percent. currentZoomLevel must be one of them for the FindIndex lookups;
        /// the start value 100 sits at index 4.
        /// </summary>
        private readonly List<int> zoomLevels = new List<int>
            {
                10,
                30,
                50,
                75,
                100,
                125,
                150,
                200,
                250,
                300,
                400,
            };
        private int currentZoomLevel = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfViewerView"/> class.
        /// </summary>
        public PdfViewerView()
        {
            InitializeComponent();

            Loaded += PdfViewerView_Loaded;
        }

        private void PdfViewerView_Loaded(object sender, RoutedEventArgs e)
        {
            // Shrink the window to fit the working area of the screen

            try
            {
                var heightFromScreen = this.GetHeightFromScreen(this);
                // Reads the non-public static SystemParameters.Dpi through reflection. If the
                // property is missing or any step fails, the catch leaves the window height
                // unchanged.
                var dpiProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                var dpi = (int)dpiProperty.GetValue(null, null);
                // Example: with dpi 144 the factor is 1.5, so a 1440-pixel working area becomes
                // 960 DIPs. A taller window is then set to 940 high at Top 10.
                var dpiDec = dpi / (decimal)96;
                var heightUsableInDeviceIndependentPixels = (double)(heightFromScreen / dpiDec);
                if (heightUsableInDeviceIndependentPixels > 0 && Height > heightUsableInDeviceIndependentPixels)
                {
                    Height = heightUsableInDeviceIndependentPixels - 20;
                    Top = 10;
                }
            }
            catch
            {
            }

            if (this.DataContext is PdfViewerViewModel model && model.PrintDocument != null)
            {
	            this.printSinglePageDocument = model.PrintDocument;
                // The document must be rendered before PageCount is read, since the page count
                // comes from this render.
                this.printSinglePageDocument.RenderPage(true);

                this.PageCount.Text = this.printSinglePageDocument.PageCount.ToString();
                this.SetPageToScreen(1);
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Collects the page visuals again for printing; each is cast to Canvas.
            var canvasesToPrint = printSinglePageDocument.ReprintScreens();
            // The same A4 size in device independent pixels that PdfPageViewer uses for its page.
            var xpsDoc = new WpfPrint(new Size(793.33333333333337d, 1122.6666666666667d));

            for (var i = 0; i < canvasesToPrint.Count; i++)
            {
                var canvas = (Canvas)canvasesToPrint[i];
                // Measured against the printer's printable area but arranged at full page size.
                canvas.Measure(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                canvas.Arrange(new Rect(0, 0, 793.33333333333337d, 1122.6666666666667d));

                xpsDoc.AddUIElement(canvas);
                // StartPage is called between canvases only, not after the last one.
                if (i != canvasesToPrint.Count - 1)
                {
                    xpsDoc.StartPage();
                }
            }

            var writer = PrintQueue.CreateXpsDocumentWriter(dialog.PrintQueue);
            writer.Write(xpsDoc.CurrentFixedDocument);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            printSinglePageDocument.SaveToPdf();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // At the lowest step, 10%, nothing happens. A level not found in the list gives -1 and
            // is also ignored.
            var currentIndex = zoomLevels.FindIndex(a => a == currentZoomLevel);
            if (currentIndex <= 0)
            {
                return;
            }

            currentZoomLevel = zoomLevels[currentIndex - 1];
            PdfPageViewer.ZoomCanvas(currentZoomLevel);
            ZoomLevel.Text = $"{currentZoomLevel}%";
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // At 400% nothing happens. A level not found in the list gives -1, so the next step
            // would be index 0, 10%.
            var currentIndex = zoomLevels.FindIndex(a => a == currentZoomLevel);
            if (currentIndex == zoomLevels.Count - 1)
            {
                return;
            }

            currentZoomLevel = zoomLevels[currentIndex + 1];
            PdfPageViewer.ZoomCanvas(currentZoomLevel);
            ZoomLevel.Text = $"{currentZoomLevel}%";
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            this.SetPageToScreen(printSinglePageDocument.CurrentPage + 1);
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            this.SetPageToScreen(printSinglePageDocument.CurrentPage - 1);
        }

        private void SetPageToScreen(int pageNumber)
        {
            // Clamps to 1..PageCount. Example: on page 3 of 3, Next asks for 4, which is clamped
            // to 3; the canvas is not replaced, but the buttons are refreshed.
            if (pageNumber < 1)
            {
                pageNumber = 1;
            }

            if (pageNumber > printSinglePageDocument.PageCount)
            {
                pageNumber = printSinglePageDocument.PageCount;
            }

            // Only a different page is fetched and shown. The label is read from CurrentPage after
            // GetScreenPage returns.
            if (pageNumber != printSinglePageDocument.CurrentPage)
            {
                this.PdfPageViewer.SetCanvas((Canvas)printSinglePageDocument.GetScreenPage(pageNumber));
                this.CurrentPage.Text = printSinglePageDocument.CurrentPage.ToString();
            }

            // Next and Previous are enabled from the document's current page, so they are off at
            // the last and first page.
            this.Next.IsEnabled = printSinglePageDocument.CurrentPage < printSinglePageDocument.PageCount;
            this.Previous.IsEnabled = printSinglePageDocument.CurrentPage > 1;
        }

        private int GetHeightFromScreen(Window window)
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(window);
            // The working area height is in physical pixels of the screen that holds the window,
            // which is why the load handler divides it by the DPI factor.
            return System.Windows.Forms.Screen.FromHandle(wih.Handle).WorkingArea.Height;
        }
	}
}
