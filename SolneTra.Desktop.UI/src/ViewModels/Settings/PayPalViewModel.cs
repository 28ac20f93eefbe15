/*
 * Builds the order page's web address from the priced summary and the customer's company details.
 * It also passes the page's outcome back to the NewPaymentViewModel that created it. Each query
 * value is trimmed and URL-escaped, and empty values are left out.
 */
using Caliburn.Micro;
using SolneTra.Domain.Models;
using System;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI.ViewModels.Settings
{
    internal class PayPalViewModel : Screen
    {
        private readonly NewPaymentViewModel vm;

        public PayPalViewModel(NewPaymentSummaryViewModel summary, CompanyDetailsModel customer, bool isDevMode, string theme, NewPaymentViewModel vm)
        {
            this.vm = vm;
            // Every parameter follows the single "?" that starts urlArgs, and the path is added
            // between the base and the arguments.
            var url = "https://orders.example/";
            var urlArgs = "?";
            // The total is written with two decimals, e.g. 135 becomes "135.00". The tier is sent
            // as its index, and users as the extra count rather than the total.
            urlArgs = AppendURLValue(urlArgs, "amount", summary.TotalDue.ToString("0.00"));
            urlArgs = AppendURLValue(urlArgs, "firstname", customer.FirstName);
            urlArgs = AppendURLValue(urlArgs, "lastname", customer.Surname);
            urlArgs = AppendURLValue(urlArgs, "email", customer.Email);
            // Telephone is used when it is non-empty, otherwise Mobile; if both are empty the
            // parameter is omitted.
            urlArgs = AppendURLValue(urlArgs, "phone", !string.IsNullOrEmpty(customer.Telephone) ? customer.Telephone : customer.Mobile);
            urlArgs = AppendURLValue(urlArgs, "licencetype", summary.SelectedLicenceIndex.ToString());
            urlArgs = AppendURLValue(urlArgs, "custid", customer.Id.ToString());
            urlArgs = AppendURLValue(urlArgs, "users", summary.AdditionalUsers.ToString());
            urlArgs = AppendURLValue(urlArgs, "usrcolour", ThemeToHex(theme));
            // Booleans are sent as "True" or "False", as bool.ToString writes them.
            urlArgs = AppendURLValue(urlArgs, "dovat", summary.DoVAT.ToString());
            urlArgs = AppendURLValue(urlArgs, "sandbox", isDevMode.ToString());

            WebAddress = url + @"mtdorders/mtdorder" + urlArgs;
        }

        public string WebAddress { get; private set; }

        /// <summary>
        /// Completion and errors are forwarded unchanged to the parent purchase screen, which
        /// stores the licence or shows the message and closes the dialog.
        /// </summary>
        public async Task OrderCompleteAsync(string visibleId, int invoiceNumber)
        {
            await vm.OrderCompleteAsync(visibleId, invoiceNumber);
        }

        public void OrderError(string message)
        {
            vm.OrderError(message);
        }

        /// <summary>
        /// The first pair goes straight after "?" and later pairs after "&amp;". Skipped pairs add
        /// nothing, so the first non-empty value opens the list. A value of " a b " is sent as
        /// "a%20b". Null or blank values and empty keys leave url unchanged.
        /// </summary>
        private string AppendURLValue(string url, string key, string value)
        {
            if(!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(value.Trim()))
            {
                if(!string.IsNullOrEmpty(key))
                {
                    if(url == "?")
                        url += key + "=" + Uri.EscapeDataString(value.Trim());
                    else
                        url += "&" + key + "=" + Uri.EscapeDataString(value.Trim());
                }
            }
            return url;
        }

        /// <summary>
        /// Theme names are matched in lower case, so "Deep Orange" and "deep orange" give the same
        /// code. An unknown name gives the same code as "blue".
        /// </summary>
        private string ThemeToHex(string theme)
        {
            switch(theme.ToLower())
            {
                case "yellow":
                    return "FFEB3B";
                case "amber":
                    return "FFC107";
                case "deep orange":
                    return "FF5722";
                case "light blue":
                    return "03A9F4";
                case "teal":
                    return "009688";
                case "cyan":
                    return "00BCD4";
                case "pink":
                    return "E91E63";
                case "green":
                    return "4CAF50";
                case "deep purple":
                    return "673AB7";
                case "indigo":
                    return "3F51B5";
                case "light green":
                    return "8BC34A";
                case "lime":
                    return "CDDC39";
                case "red":
                    return "F44336";
                case "orange":
                    return "FF9800";
                case "purple":
                    return "9C27B0";
                case "blue grey":
                    return "607D8B";
                case "grey":
                    return "9E9E9E";
                case "brown":
                    return "795548";
                case "blue":
                    return "2196F3";
                default:
                    return "2196F3";
            }
        }
    }
}
