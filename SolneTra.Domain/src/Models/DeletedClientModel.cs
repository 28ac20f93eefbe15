/*
 * Display model for a deleted client; DeletedBy is carried as text rather than an id.
 */
using System;

namespace SolneTra.Domain.Models
{
    public class DeletedClientModel
    {
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public string VatNumber { get; set; }
        public string DeletedBy { get; set; }
        public DateTime DateDeleted { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// When ClientName is null or empty, the name is built from the non-empty Title, FirstName
        /// and LastName joined by single spaces. If all three are empty, the result is an empty
        /// string.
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
    }
}
