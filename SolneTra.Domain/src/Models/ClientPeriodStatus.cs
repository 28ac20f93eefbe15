/*
 * Flattened view of one client's status for one period, with helpers that format the client name
 * and the status for display.
 */
namespace SolneTra.Domain.Models
{
    public class ClientPeriodStatus
    {
        public int ClientId { get; set; }
        public int PeriodId { get; set; }
        public string ClientName { get; set; }
        public string ClientRef { get; set; }
        public PeriodStatus Status { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// ClientName wins when it is non-empty. Otherwise the non-empty Title, FirstName and
        /// LastName are joined with single spaces and trimmed, so Title "Mr", a null FirstName and
        /// LastName "X" give "Mr X".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(ClientName))
                {
                    var name = string.Empty;
                    if (!string.IsNullOrEmpty(Title)) name += Title + " ";
                    if (!string.IsNullOrEmpty(FirstName)) name += FirstName + " ";
                    if (!string.IsNullOrEmpty(LastName)) name += LastName + " ";

                    return name.Trim();
                }
                else
                {
                    return ClientName;
                }
            }
        }

        public string StatusAsString
        {
            get
            {
                // PeriodStatus.None shows as "Data entry"; any other value shows its enum name.
                if (Status == PeriodStatus.None)
                {
                    return "Data entry";
                }

                return Status.ToString();
            }
        }
    }
}
