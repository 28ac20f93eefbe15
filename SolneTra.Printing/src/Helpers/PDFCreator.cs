/*
 * Produces a one-page invoice PDF. The first page of a PDF embedded in the assembly is imported as
 * the background. Fixed seller details, the customer's address, the issue date, the invoice
 * number, a ruled item grid, one item line, an optional discount and the totals are then drawn at
 * fixed point positions. GetInvoiceNumber supplies the number used both in the file name and on
 * the page. The drawing helpers share three rectangle fields that each call repositions, so the
 * instance carries drawing state between calls. The file is written to an Invoices folder under
 * common application data, replacing any file of the same name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SolneTra.Domain.Models;

namespace SolneTra.Printing.Helpers
{
  public class PDFCreator
  {
    /// <summary>
    /// Returns the full path of the written file. When displayPdf is true it also passes that path
    /// to Process.Start.
    /// </summary>
    public string CreatePDF(InvoiceDetailsEntity details, CompanyDetailsModel company, bool displayPdf = false)
    {
      var invoiceFolder = GetInvoiceFolder();
      // GetInvoiceFolder already tries to create the folder, so this throws only if the folder
      // still does not exist.
      if (!Directory.Exists(invoiceFolder)) throw new ApplicationException("Unable to establish pdf environment");

      var file = Path.Combine(invoiceFolder, "Invoice " + GetInvoiceNumber(details) + ".pdf");
      if (File.Exists(file)) File.Delete(file);

      // VAT rows appear when VAT is non-zero or net and gross differ. Net 100, VAT 20, gross 120
      // shows Net, VAT and Amount Paid; net 100, VAT 0, gross 100 shows only Amount Paid, placed
      // at 752.
      var displayVatValueRows = details.VATAmount != decimal.Zero || details.NetAmount != details.GrossAmount;

      // Import mode lets the template page be added to a second document. The new document is
      // bound to the target file, and closing it writes that file.
      using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SolneTra.Printing.Resources.logo.pdf"))
      using (var templatePdfDoc = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
      using (var pdfDoc = new PdfDocument(file))
      {
        var logoPage = pdfDoc.AddPage(templatePdfDoc.Pages[0]);

        var standardFont = GetFont(10, false);
        var boldFont = GetFont(10, true);
        var italicFont = GetFont(8, false, true);

        using (var gfx = XGraphics.FromPdfPage(logoPage))
        {
          double x = 400;
          PrintStringItem(gfx, standardFont, "FenroTor", x, 50);
          PrintStringItem(gfx, standardFont, "1 Example Street", x, 50 + 12);
          PrintStringItem(gfx, standardFont, "Example Town", x, 50 + 24);
          PrintStringItem(gfx, standardFont, "AB1 2CD", x, 50 + 36);
          PrintStringItem(gfx, standardFont, "sales@vendor.example", x, 50 + 55);
          // This uses the centred overload, which takes only y, so the line goes at y 800
          // (PageWidth 592 plus 208).
          PrintStringItem(gfx, standardFont, "VAT Registration Number : 000 0000 00", PageWidth + 208);

          var address = company.GetAddress();

          x = BoderLeft;
          // Address lines start 12 points below the heading at 180, so three lines land at 192,
          // 204 and 216.
          var y = 130 + 50;

          PrintStringItem(gfx, boldFont, "Invoice to:", x, y);

          foreach (var line in address)
          {
            y = y + 12;
            PrintStringItem(gfx, standardFont, line, x, y);
          }

          y = y + 30;
          PrintStringItem(gfx, boldFont, "Date of issue:", x, 285);
          PrintStringItem(gfx, standardFont, details.DateOfIssue.ToString("dd/MM/yyyy"), 165, 285);

          // The invoice number is centred across the page at y 320.
          PrintStringItem(gfx, GetFont(12, true), "INVOICE No. " + GetInvoiceNumber(details), 320);

          BuildGrid(gfx, displayVatValueRows);

          // In the item row, quantity and description sit at 450; the sub-description and price
          // sit 11 points lower, and the licence key 31 points lower.
          y = 450;
          PrintStringItem(gfx, standardFont, "1", BoderLeft + 20, y);
          PrintStringItem(gfx, standardFont, details.Description, BoderLeft + 70, y);
          y = y + 11;
          PrintStringItem(gfx, italicFont, details.SubDescription, BoderLeft + 70, y);
          PrintMoneyItem(gfx, standardFont, details.ItemAmount, 400, y);
          PrintStringItem(gfx, GetFont(8, true), "Licence Key: " + details.LicenceKey, BoderLeft + 70, y + 20);

          y = 570;
          // The discount rate is a fraction scaled to a percent, so 0.125 prints as 12.5%
          // Discount, and the amount is printed negated. The VAT rate below is printed without
          // scaling.
          if (details.DiscountAmount > decimal.Zero)
          {
            PrintStringItem(gfx, standardFont, "1", BoderLeft + 20, y);
            PrintStringItem(gfx, standardFont, (details.DiscountRate * 100).ToString("0.##") + "% Discount", BoderLeft + 70, y);
            PrintMoneyItem(gfx, standardFont, -details.DiscountAmount, 400, y);
          }

          if (displayVatValueRows)
          {
            PrintStringItem(gfx, standardFont, "Net", 330, 722);
            PrintMoneyItem(gfx, standardFont, details.NetAmount, 400, 722);

            PrintStringItem(gfx, standardFont, string.Format("VAT @ {0}%", details.VATRate.ToString("0.##")), 330, 737);
            PrintMoneyItem(gfx, standardFont, details.VATAmount, 400, 737);

            PrintStringItem(gfx, boldFont, "Amount Paid", 330, 757);
            PrintMoneyItem(gfx, standardFont, details.GrossAmount, 400, 757);
          }
          else
          {
            PrintStringItem(gfx, boldFont, "Amount Paid", 330, 752);
            PrintMoneyItem(gfx, standardFont, details.GrossAmount, 400, 752);
          }
        }

        logoPage.Close();
        pdfDoc.Close();
      }

      if (displayPdf) Process.Start(file);

      return file;
    }

    /// <summary>
    /// Creates the folder and any missing parent folders on first use.
    /// </summary>
    private string GetInvoiceFolder()
    {
      var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FenroTor", "MTD SolneTra", "Invoices");
      if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

      return folder;
    }

    /// <summary>
    /// Bold and italic together give BoldItalic; otherwise the single requested style is used, or
    /// Regular.
    /// </summary>
    private XFont GetFont(double size, bool isBold, bool isItalic = false)
    {
      var fontStyle = XFontStyleEx.Regular;

      if (isBold && isItalic)
      {
        fontStyle = XFontStyleEx.BoldItalic;
      }
      else if (isBold)
      {
        fontStyle = XFontStyleEx.Bold;
      }
      else if (isItalic)
      {
        fontStyle = XFontStyleEx.Italic;
      }

      return new XFont("Verdana", size, fontStyle);
    }

    /// <summary>
    /// These rectangles are reused, 100 and 200 points wide and 15 high. Only their Location
    /// changes per call, so every item's cell size stays fixed.
    /// </summary>
    private XRect _moneyRect = new XRect(0, 0, 100, 15);
    private XRect _stringRect = new XRect(0, 0, 200, 15);
    private XRect _stringRectCenter = new XRect(20, 20, PageWidth, 15);

    /// <summary>
    /// Places left-aligned text in a rectangle whose top-left corner is (x, y), centred vertically
    /// on y + 7.5.
    /// </summary>
    private void PrintStringItem(XGraphics gfx, XFont font, string value, double x, double y)
    {
      var format = new XStringFormat();
      format.Alignment = XStringAlignment.Near;
      format.LineAlignment = XLineAlignment.Center;

      _stringRect.Location = new XPoint(x, y);
      gfx.DrawString(value, font, XBrushes.Black, _stringRect, format);
    }

    /// <summary>
    /// Centres text in a 592-point-wide rectangle starting at x 1, so the text's centre falls at x
    /// 297.
    /// </summary>
    private void PrintStringItem(XGraphics gfx, XFont font, string value, double y)
    {
      var format = new XStringFormat();
      format.Alignment = XStringAlignment.Center;
      format.LineAlignment = XLineAlignment.Center;

      _stringRectCenter.Location = new XPoint(1, y);
      gfx.DrawString(value, font, XBrushes.Black, _stringRectCenter, format);
    }

    private static double BoderLeft = 80;
    private static double PageWidth = 592;

    /// <summary>
    /// Right-aligns the amount in a 100-point rectangle starting at x, so with x 400 every amount
    /// ends at 500. The format shows two decimals and no thousands separator, so 1234.5 gives
    /// £1234.50.
    /// </summary>
    public void PrintMoneyItem(XGraphics gfx, XFont font, decimal value, double x, double y)
    {
      var format = new XStringFormat();
      format.Alignment = XStringAlignment.Far;
      format.LineAlignment = XLineAlignment.Center;

      _moneyRect.Location = new XPoint(x, y);
      gfx.DrawString(value.ToString("£0.00"), font, XBrushes.Black, _moneyRect, format);
    }

    /// <summary>
    /// Rules the item table between x 80 and 512 (PageWidth less BoderLeft), with column lines at
    /// 130 and 432 and a header band from 360 to 385. With VAT rows the body ends at 720, and a
    /// totals box from x 312 runs down to 775 with an inner rule at 755. Without them the body ends
    /// at 740 and the box spans 740 to 775.
    /// </summary>
    public void BuildGrid(XGraphics gfx, bool displayVatRows)
    {
      var pen = new XPen(XColors.Black, 0.5);

      var top = 360d;
      var right = PageWidth - BoderLeft;
      gfx.DrawLine(pen, BoderLeft, top, right, top);
      gfx.DrawLine(pen, BoderLeft, top + 25, right, top + 25);
      if (displayVatRows)
      {
        gfx.DrawLine(pen, right - 200, top + 395, right, top + 395);
        gfx.DrawLine(pen, right - 200, top + 415, right, top + 415);
        gfx.DrawLine(pen, BoderLeft, top + 360, right, top + 360);

        gfx.DrawLine(pen, BoderLeft, top, BoderLeft, top + 360);
        gfx.DrawLine(pen, BoderLeft + 50, top, BoderLeft + 50, top + 360);
        gfx.DrawLine(pen, right - 80, top, right - 80, top + 415);
        gfx.DrawLine(pen, right, top, right, top + 415);
        gfx.DrawLine(pen, right - 200, top + 360, right - 200, top + 415);
      }
      else
      {
        gfx.DrawLine(pen, BoderLeft, top + 380, right, top + 380);
        gfx.DrawLine(pen, right - 200, top + 415, right, top + 415);

        gfx.DrawLine(pen, BoderLeft, top, BoderLeft, top + 380);
        gfx.DrawLine(pen, BoderLeft + 50, top, BoderLeft + 50, top + 380);
        gfx.DrawLine(pen, right - 80, top, right - 80, top + 415);
        gfx.DrawLine(pen, right, top, right, top + 415);
        gfx.DrawLine(pen, right - 200, top + 380, right - 200, top + 415);
      }
      

      // Header labels sit 5 points below the top rule.
      var headerFont = GetFont(10, true);
      PrintStringItem(gfx, headerFont, "Qty", BoderLeft + 15, top + 5);
      PrintStringItem(gfx, headerFont, "Description", BoderLeft + 100, top + 5);
      PrintStringItem(gfx, headerFont, "Price", 460, top + 5);
    }

    /// <summary>
    /// Numbers below 1500, or any invoice issued after a fixed cutoff date, get the CS prefix. So
    /// 1499 gives CS1499, while 1600 issued before the cutoff stays 1600.
    /// </summary>
    private string GetInvoiceNumber(InvoiceDetailsEntity details)
    {
      var prefix = string.Empty;

      if (details.InvoiceNumber < 1500 || details.DateOfIssue.Date > new DateTime(2024, 4, 1))
      {
        prefix = "CS";
      }

      return string.Format("{0}{1}", prefix, details.InvoiceNumber);
    }
  }
}
