/*
 * Lays out report rows at fixed point positions on A4-sized pages, and sends them either to a PDF
 * document or to screen pages that are only measured. A subclass supplies Title and
 * RenderDocument. SaveToPdf and ReprintScreens call RenderDocument, then save the PDF or return
 * the screen pages. All drawing shares one XGraphics and a running vertical position, yPos. Each
 * Print helper checks for room, draws at yPos and moves it down, and a new page starts once yPos
 * passes the bottom border. Until BeginPrinting creates the graphics, every helper that checks gfx
 * draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Win32;
using PdfSharp.Charting;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SolneTra.Common.UI.Interfaces;

namespace SolneTra.Printing.Base
{
  internal abstract class PrintingBase : IDisposable
  {
    /// <summary>
    /// Used only to show exceptions from SaveToPdf; the parameterless constructor leaves it unset.
    /// </summary>
    private readonly IMessagingService messagingService;

    /// <summary>
    /// These are the cell widths of the fixed three-cell rows. With LeftOffset 0 the box-number,
    /// text and amount cells start at x 35, 60 and 360, so amounts end at 460.
    /// </summary>
    private const int BoxIdWidth = 25;
    private const string FontName = "Verdana";
    private const double RowHeight = 14;
    private const double AmountWidth = 100;
    private const double TextWidth = 300;
    private const double PageBorderTop = 50;
    /// <summary>
    /// Rows start at y 50, and a new page begins once yPos exceeds 800. With LineHeight 1 rows sit
    /// at 50, 64, and so on up to 792, so 54 rows fit before the row at 806 moves to a new page.
    /// </summary>
    private const double PageBorderBottom = 800;
    private const double PageBorderLeft = 35;

    private PdfDocument pdfDoc;
    private readonly XPen linePen = new XPen(XColors.DarkGray, 1);

    private readonly XFont defaultFont;
    private readonly XFont defaultBoldFont;

    private readonly XStringFormat leftFormat;
    private readonly XStringFormat rightFormat;
    private readonly XStringFormat centerFormat;

    /// <summary>
    /// For example, 1234.5 prints as £1,234.50, and the whole-pound format prints 1234.4 as £1,234.
    /// </summary>
    private const string DefaultMoneyFormat = "£###,###,##0.00";
    private const string WholePoundMoneyFormat = "£###,###,##0";
    private double pageWidth;
    /// <summary>
    /// Holds the top edge of the next row in points from the page top. BeginPrinting and each page
    /// break reset it to PageBorderTop.
    /// </summary>
    private double yPos = PageBorderTop;
    private XGraphics gfx;

    /// <summary>
    /// Holds the absolute x position of each column, set by SetColumns. PrintTextColumns indexes
    /// this list by text position without checking it is set.
    /// </summary>
    private List<double> columns;
    private List<double> columnTextWidths;
    private List<HorizontalAlignment> columnAlignments;

    /// <summary>
    /// Collects screen pages when PrintingScreens is null. GetScreenPage and AllScreenPages read
    /// only this list.
    /// </summary>
    private readonly List<object> screenPages = new List<object>();
    private bool forScreen;
    /// <summary>
    /// Multiplies RowHeight for the advance after each printed row: at 1.5 rows advance 21 points
    /// instead of 14. AddBlankRow and HorizontalLine ignore it.
    /// </summary>
    protected double LineHeight { get; set; } = 1;

    public abstract void RenderDocument(bool forScreen = false);

    public abstract string Title { get; }

    protected PrintingBase()
    {
      pdfDoc = new PdfDocument();
      defaultFont = new XFont(FontName, 10, XFontStyleEx.Regular);
      defaultBoldFont = new XFont(FontName, 10, XFontStyleEx.Bold);

      // LineAlignment Center centres the text vertically within each 14-point row rectangle.
      leftFormat = new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center };
      rightFormat = new XStringFormat { Alignment = XStringAlignment.Far, LineAlignment = XLineAlignment.Center };
      centerFormat = new XStringFormat { Alignment = XStringAlignment.Center, LineAlignment = XLineAlignment.Center };
    }

    protected PrintingBase(IMessagingService messagingService) : this()
    {
      this.messagingService = messagingService;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the graphics first, then closes and disposes the document those graphics may be
    /// drawing into.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (gfx != null) gfx.Dispose();

      if (pdfDoc != null)
      {
        pdfDoc.Close();
        pdfDoc.Dispose();
      }
    }

    /// <summary>
    /// Resets the page count and position for a fresh render. The forScreen flag stored here also
    /// decides which kind of page CheckRemainingPageSpace adds later.
    /// </summary>
    public void BeginPrinting(bool forScreen)
    {
      this.forScreen = forScreen;
      PageCount = 0;
      yPos = PageBorderTop;
      if (gfx != null) gfx.Dispose();

      if (forScreen)
      {
        AddNewScreen();
      }
      else
      {
        // Each render starts a new document, so saving again holds the pages once; the one it
        // replaces is released here, as Dispose releases only the last.
        pdfDoc?.Dispose();
        pdfDoc = new PdfDocument();
        AddNewPdfPage();
      }
    }

    protected void EndPrinting()
    {
      if (gfx != null) gfx.Dispose();
    }

    /// <summary>
    /// When set, new screen pages go into this list instead of the internal one. ReprintScreens
    /// sets a fresh list before each screen render.
    /// </summary>
    public List<object> PrintingScreens { get; set; }

    protected void AddNewScreen()
    {
      if (gfx != null) gfx.Dispose();

      var canvas = new Canvas();
      // A screen page is 595 by 842 points, the A4 size in points, so layout matches the PDF
      // pages. PDFsharp 6 has no canvas renderer, so screen pages are only measured: the page
      // count matches the PDF, but the canvas stays blank.
      gfx = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);
      pageWidth = gfx.PageSize.Width;

      if (PrintingScreens != null)
      {
        PrintingScreens.Add(canvas);
      }
      else
      {
        screenPages.Add(canvas);
      }

      PageCount++;
    }

    /// <summary>
    /// Adds an A4 page and points gfx at it, so all later drawing lands on the new page. pageWidth
    /// is read from the page in points, about 595 for A4. With no document it adds nothing and
    /// returns null.
    /// </summary>
    protected PdfPage AddNewPdfPage()
    {
      PdfPage page = null;

      if (pdfDoc != null)
      {
        page = pdfDoc.AddPage();
        page.Size = PdfSharp.PageSize.A4;
        pageWidth = page.Width;
        gfx = XGraphics.FromPdfPage(page, XGraphicsUnit.Point);
        PageCount++;
      }

      return page;
    }

    /// <summary>
    /// Each call replaces the whole list. Positions are absolute page x values, not shifted by
    /// PageBorderLeft or LeftOffset.
    /// </summary>
    protected void SetColumns(params double[] columnWidths)
    {
      columns = new List<double>();
      foreach (var width in columnWidths)
      {
        columns.Add(width);
      }
    }

    /// <summary>
    /// Sets the width of each column's text rectangle. If it is never set, every column uses
    /// TextWidth, 300 points.
    /// </summary>
    protected void SetColumnTextWidths(params double[] columnsWidths)
    {
      columnTextWidths = new List<double>();
      foreach (var width in columnsWidths)
      {
        columnTextWidths.Add(width);
      }
    }

    /// <summary>
    /// Sets the alignment of each column. If it is never set, all columns are left-aligned.
    /// </summary>
    protected void SetColumnsAlignment(params HorizontalAlignment[] columnAlignment)
    {
      columnAlignments = new List<HorizontalAlignment>();
      foreach (var alignment in columnAlignment)
      {
        columnAlignments.Add(alignment);
      }
    }

    protected void PrintTextColumns(params string[] texts)
    {
      PrintTextColumns(false, texts);
    }

    /// <summary>
    /// Draws texts[i] in column i on one row. With columns 35, 200 and 400, texts A, null and C
    /// draw A at 35 and C at 400; the null is skipped but still counted, so C keeps its column.
    /// There must be at least as many columns as texts, and as many widths and alignments when
    /// those are set.
    /// </summary>
    protected void PrintTextColumns(bool bold, params string[] texts)
    {
      var idx = 0;
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        foreach (var text in texts)
        {
          if (!string.IsNullOrEmpty(text))
          {
            var alignment = leftFormat;

            if (columnAlignments != null)
            {
              switch (columnAlignments[idx])
              {
                case HorizontalAlignment.Right:
                  alignment = rightFormat;
                  break;
                case HorizontalAlignment.Center:
                  alignment = centerFormat;
                  break;
                default:
                  alignment = leftFormat;
                  break;
              }
            }

            var width = TextWidth;
            if (columnTextWidths != null)
            {
              width = columnTextWidths[idx];
            }

            var rect = new XRect(columns[idx], yPos, width, RowHeight);

            gfx.DrawString(text, bold ? defaultBoldFont : defaultFont, XBrushes.Black, rect, alignment);
          }

          idx++;
        }

        yPos += RowHeight * LineHeight;
      }
    }

    /// <summary>
    /// Uses the same cells as the box rows but leaves the box-number cell empty, so the text lines
    /// up with the boxed rows.
    /// </summary>
    protected void PrintLineAndMoney(string text, decimal amount, bool wholePoundFormat = false)
    {
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        var textRect = new XRect(PageBorderLeft + LeftOffset + BoxIdWidth, yPos, TextWidth, RowHeight);
        var moneyRect = new XRect(PageBorderLeft + LeftOffset + BoxIdWidth + TextWidth, yPos, AmountWidth, RowHeight);

        gfx.DrawString(text, defaultFont, XBrushes.Black, textRect, leftFormat);
        gfx.DrawString(amount.ToString(wholePoundFormat ? WholePoundMoneyFormat : DefaultMoneyFormat), defaultFont, XBrushes.Black, moneyRect, rightFormat);

        yPos += RowHeight * LineHeight;
      }
    }

    protected void PrintBoxNumberLineAndMoney(string boxId, string text, decimal amount, bool wholePoundFormat = false)
    {
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        //For some reason having each string in a different rect gives a line spacing which matches the MTD Apps
        var idRect = new XRect(PageBorderLeft + LeftOffset, yPos, BoxIdWidth, RowHeight);
        var textRect = new XRect(PageBorderLeft + LeftOffset + BoxIdWidth, yPos, TextWidth, RowHeight);
        var moneyRect = new XRect(PageBorderLeft + LeftOffset + BoxIdWidth + TextWidth, yPos, AmountWidth, RowHeight);

        gfx.DrawString(boxId, defaultFont, XBrushes.Black, idRect, leftFormat);
        gfx.DrawString(text, defaultFont, XBrushes.Black, textRect, leftFormat);
        // The amount is right-aligned in its 100-point cell, so amounts of any length end at the
        // same x.
        gfx.DrawString(amount.ToString(wholePoundFormat ? WholePoundMoneyFormat : DefaultMoneyFormat), defaultFont, XBrushes.Black, moneyRect, rightFormat);

        yPos += RowHeight * LineHeight;
      }
    }

    protected void PrintBoxNumberAndLine(string boxId, string text)
    {
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        //For some reason having each string in a different rect gives a line spacing which matches the MTD Apps
        var idRect = new XRect(PageBorderLeft + LeftOffset, yPos, BoxIdWidth, RowHeight);
        var textRect = new XRect(PageBorderLeft + LeftOffset + BoxIdWidth, yPos, TextWidth, RowHeight);

        gfx.DrawString(boxId, defaultFont, XBrushes.Black, idRect, leftFormat);
        gfx.DrawString(text, defaultFont, XBrushes.Black, textRect, leftFormat);

        yPos += RowHeight * LineHeight;
      }
    }

    /// <summary>
    /// Titles are centred across the full page width rather than placed from the left border.
    /// </summary>
    protected void PrintTitle(string text)
    {
      PrintString(text, 16, true);
    }

    protected void PrintSubTitle(string text, bool isBold = false)
    {
      PrintString(text, 12, isBold);
    }

    protected void PrintSmallTitle(string text, bool isBold = false)
    {
      PrintString(text, 8, isBold);
    }

    /// <summary>
    /// Centres default-size text over the full page width in a 28-point rectangle. Its vertical
    /// centre, yPos + 14, is where the next row starts, while yPos advances only one row.
    /// </summary>
    protected void PrintDefaultString(string text)
    {
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        var rect = new XRect(0, yPos, pageWidth, 28);
        gfx.DrawString(text, defaultFont, XBrushes.Black, rect, centerFormat);

        yPos += RowHeight * LineHeight;
      }
    }

    /// <summary>
    /// Draws a single left-aligned text cell starting at the left border plus LeftOffset.
    /// </summary>
    protected void PrintLine(string text, bool isBold = false)
    {
      if (gfx != null)
      {

        CheckRemainingPageSpace();

        var rect = new XRect(PageBorderLeft + LeftOffset, yPos, TextWidth, RowHeight);
        gfx.DrawString(text, isBold ? defaultBoldFont : defaultFont, XBrushes.Black, rect, leftFormat);

        yPos += RowHeight * LineHeight;
      }
    }

    /// <summary>
    /// Moves yPos down 7 points and draws the rule there, inset on both sides by the border plus
    /// offset. On a 595-point page with offset 0 it runs from x 35 to 560. Page space is checked
    /// only by the next printed row.
    /// </summary>
    protected void HorizontalLine(double offset = 0)
    {
      if (gfx != null)
      {
        yPos = yPos + 7;
        gfx.DrawLine(linePen, PageBorderLeft + offset, yPos, pageWidth - (PageBorderLeft + offset), yPos);
      }
    }

    /// <summary>
    /// Renders in PDF mode, then saves with Title as the suggested file name.
    /// </summary>
    public void SaveToPdf()
    {
      RenderDocument();
      SaveToPdf(Title);
    }

    /// <summary>
    /// Renders in screen mode into a new list and returns it. These pages are not added to the
    /// internal list that GetScreenPage reads.
    /// </summary>
    public List<object> ReprintScreens()
    {
      PrintingScreens = new List<object>();
      RenderDocument(true);
      return PrintingScreens;
    }

    /// <summary>
    /// With no path, a save dialog asks for one; if the dialog is cancelled, path stays empty and
    /// nothing is saved. Any exception from the dialog or the save goes to the messaging service
    /// instead of the caller.
    /// </summary>
    protected void SaveToPdf(string defaultFileName, string path = "")
    {
      try
      {
        if (string.IsNullOrEmpty(path))
        {
          var dlg = new SaveFileDialog
          {
            FileName = defaultFileName,
            DefaultExt = ".pdf",
            Filter = "PDF documents (.pdf)|*.pdf"
          };

          if (dlg.ShowDialog() == true)
          {
            path = dlg.FileName;
          }
        }

        if (!string.IsNullOrEmpty(path) && pdfDoc != null)
        {
          pdfDoc.Save(path);
        }
      }
      catch (Exception ex)
      {
        messagingService.DisplayException(ex);
      }
    }

    /// <summary>
    /// Moves down 10 points per row, not scaled by LineHeight; fractional counts give partial gaps,
    /// so 0.5 adds 5. No page check is made here.
    /// </summary>
    protected void AddBlankRow(double numberofRows = 1)
    {
      yPos += (10 * numberofRows);
    }

    /// <summary>
    /// Shifts PrintLine and the box and money rows to the right; titles, columns and horizontal
    /// lines ignore it.
    /// </summary>
    public double LeftOffset { get; set; }

    /// <summary>
    /// Page numbers are 1-based: page 1 returns the first entry of the internal list and sets
    /// CurrentPage. A number above the count returns null and leaves CurrentPage unchanged.
    /// </summary>
    public object GetScreenPage(int pageNumber)
    {
      if (screenPages.Count >= pageNumber)
      {
        CurrentPage = pageNumber;
        return screenPages[pageNumber - 1];
      }
      return null;
    }

    public int CurrentPage { get; private set; }

    public int PageCount { get; private set; }

    public List<object> AllScreenPages => screenPages;

    /// <summary>
    /// Runs before each row is drawn, so it tests the row's top edge: a row starting at 792 still
    /// fits and runs down to 806.
    /// </summary>
    private void CheckRemainingPageSpace()
    {
      if (yPos > PageBorderBottom)
      {
        yPos = PageBorderTop;
        if (forScreen)
        {
          AddNewScreen();
        }
        else
        {
          AddNewPdfPage();
        }
      }
    }

    /// <summary>
    /// Builds a font of the requested size on each call and centres the text across the page width.
    /// </summary>
    private void PrintString(string text, int fontSize, bool isBold)
    {
      if (gfx != null)
      {
        CheckRemainingPageSpace();

        var rect = new XRect(0, yPos, pageWidth, 28);
        gfx.DrawString(text, new XFont(FontName, fontSize, isBold ? XFontStyleEx.Bold : XFontStyleEx.Regular), XBrushes.Black, rect, centerFormat);

        yPos += RowHeight * LineHeight;
      }
    }
  }
}
