/*
 * Builds a WPF FixedDocument for printing one page at a time, placing elements on each page's
 * canvas at a cursor position. The page size comes from the printer's imageable area or from a
 * given size, and is applied to the paginator. StartPage adds a page and resets the cursor to the
 * margins, and AddUIElement puts an element on the current page at the cursor. Callers move the
 * cursor themselves through CurX and CurY.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SolneTra.Printing.Base;

namespace SolneTra.Printing.Helpers
{
  class WpfPrint
  {
    private FixedDocument _fixedDocument;

    private FixedPage _curFixedPage;
    private Canvas _curCanvas;

    private double _marginX;
    private double _marginY;

    public FixedDocument CurrentFixedDocument { get { return _fixedDocument; } }

    public double CurX { get; set; }

    public double CurY { get; set; }

    //Custom print margins are implemented on the WpfPrint class
    public double MarginX
    {
      get
      {
        return _marginX;
      }
      // Negative margins become 0, and a cursor left of the new margin is moved onto it. Setting
      // 20 with CurX at 10 makes CurX 20, while a CurX of 50 stays where it is.
      set
      {
        if (value < 0) value = 0;
        _marginX = value;
        if (CurX < _marginX) CurX = _marginX;
      }
    }

    public double MarginY
    {
      get
      {
        return _marginY;
      }
      set
      {
        if (value < 0) value = 0;
        _marginY = value;

        if (CurY < _marginY) CurY = _marginY;
      }
    }

    /// <summary>
    /// Takes the imageable area for this ticket, so the canvas matches the printable region rather
    /// than the full sheet.
    /// </summary>
    public WpfPrint(PrintQueue printQueue, PrintTicket printTicket)
    {
      var capabilities = printQueue.GetPrintCapabilities(printTicket);
      var sz = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);

      _fixedDocument = new FixedDocument();
      _fixedDocument.DocumentPaginator.PageSize = sz;
      StartPage();
    }

    public WpfPrint(Size sz)
    {
      _fixedDocument = new FixedDocument();
      _fixedDocument.DocumentPaginator.PageSize = sz;
      StartPage();
    }

    public void StartPage()
    {
      var pageContent = new PageContent();
      _fixedDocument.Pages.Add(pageContent);

      // PageContent receives its FixedPage through IAddChild.AddChild.
      var iAddChild = pageContent as System.Windows.Markup.IAddChild;

      _curFixedPage = new FixedPage();
      iAddChild.AddChild(_curFixedPage);

      //A4 - 210mm wide, 297mm high
      _curFixedPage.Width = 793.3333333333334;
      _curFixedPage.Height = 1122.6666666666667;

      _curCanvas = new Canvas();
      // The canvas takes the paginator size, which can be smaller than the A4 FixedPage set above.
      _curCanvas.Width = _fixedDocument.DocumentPaginator.PageSize.Width;
      _curCanvas.Height = _fixedDocument.DocumentPaginator.PageSize.Height;
      _curFixedPage.Children.Add(_curCanvas);

      // Each new page starts at the margins; margins set later move the cursor only if it is
      // behind them.
      CurX = MarginX;
      CurY = MarginY;
    }

    public void AddUIElement(UIElement element)
    {
      // The element is not measured here and the cursor is not advanced, so the caller must move
      // CurX or CurY before adding the next element.
      _curCanvas.Children.Add(element);
      // Each element is placed at the current cursor position given by CurX and CurY.
      element.SetValue(Canvas.LeftProperty, CurX);
      element.SetValue(Canvas.TopProperty, CurY);
    }

    /// <summary>
    /// The values are distinct bits, so they combine: NewLine with HorzCenter is 5.
    /// </summary>
    [Flags]
    public enum ElementFlags
    {
      None = 0,
      NewLine = 1,
      BottomCheck2 = 2,
      HorzCenter = 4,
      HorzRight = 8,
    }
  }
}
