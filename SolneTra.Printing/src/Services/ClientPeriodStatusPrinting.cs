/*
 * Prints a one-table report of clients, with each client's reference and status, for the month
 * given as text. The constructor only stores the rows and month, and points RenderPage at
 * RenderDocument, which the viewer calls with true when it renders for screen.
 */
using System;
using System.Collections.Generic;
using PdfSharp.Charting;
using SolneTra.Domain.Models;
using SolneTra.Printing.Base;
using SolneTra.Printing.Interfaces;

namespace SolneTra.Printing.Services
{
    internal class ClientPeriodStatusPrinting : PrintingBase, IPrintDocument
    {
        private readonly List<ClientPeriodStatus> rows;
        private readonly string monthAndYear;

        public ClientPeriodStatusPrinting(List<ClientPeriodStatus> rows, string monthAndYear)
        {
            this.rows = rows;
            this.monthAndYear = monthAndYear;

            // The lambda captures this instance, so each RenderPage call renders again from the
            // same stored rows.
            RenderPage = s => RenderDocument(s);
        }

        public Action<bool> RenderPage { get; }

    public override string Title => "Client status for periods due " + monthAndYear;

        public override void RenderDocument(bool forScreen = false)
        {
            // A null list renders nothing, not even a title, because BeginPrinting is never
            // reached. An empty list still prints the title and column headers.
            if (rows == null)
            {
                return;
            }

            BeginPrinting(forScreen);

            // Three column positions are shared by the header row and every data row.
            SetColumns(75, 300, 450);
            PrintTitle(Title);
            AddBlankRow(3);

            PrintTextColumns(true, "Client name", "Reference", "Status");
            AddBlankRow();

	        foreach (var item in rows)
	        {
	            PrintTextColumns(item.DisplayName, item.ClientRef, item.StatusAsString);
	        }

	        EndPrinting();
        }
    }
}
