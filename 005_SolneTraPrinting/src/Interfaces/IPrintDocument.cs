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

    Canvas GetScreenPage(int pageNumber);
    int PageCount { get; }
    int CurrentPage { get; }

    List<Canvas> ReprintScreens();
  }
}
