/*
 * A Caliburn.Micro screen that carries the document to display and sets the screen's display name.
 * PdfViewerView reads PrintDocument when it loads.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Printing.Interfaces;
using SolneTra.Printing.Views;

namespace SolneTra.Printing.ViewModels
{
    internal class PdfViewerViewModel : Screen
    {
        public PdfViewerViewModel(IPrintDocument printDocument)
        {
            this.DisplayName = "Document Viewer";
            this.PrintDocument = printDocument;
        }

        public IPrintDocument PrintDocument { get; }
    }
}
