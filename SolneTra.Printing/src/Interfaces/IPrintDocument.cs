using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SolneTra.Printing.Interfaces
{
  /// <summary>
  /// Contract for a printable document that can be saved to PDF or shown as on-screen pages.
  /// </summary>
  internal interface IPrintDocument
  {
    Action<bool> RenderPage { get; }
    string Title { get; }
    void SaveToPdf();

    // Screen pages are WPF Canvases, typed object so that the PDF side loads where WPF is absent.
    object GetScreenPage(int pageNumber);
    int PageCount { get; }
    int CurrentPage { get; }

    List<object> ReprintScreens();
  }
}
