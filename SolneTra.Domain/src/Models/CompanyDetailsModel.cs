/*
 * Form model for company contact details, with a GUID identity, a hand-written Validate pass over
 * the required fields and GetAddress for printable lines. Id cannot change after construction: it
 * is a new GUID by default, or parsed from a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SolneTra.Domain.Models
{
    public class CompanyDetailsModel
    {
        public CompanyDetailsModel()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// new Guid throws ArgumentNullException on null and FormatException on a string that is
        /// not a GUID.
        /// </summary>
        public CompanyDetailsModel(string guid)
        {
            Id = new Guid(guid);
        }

        [Required]
        public Guid Id { get; }

        [Required]
        public string Title { get; set; }

        [Required]
        public string Surname { get; set; }

        [Required]
        public string FirstName { get; set; }

        public string CompanyName { get; set; }

        [Required]
        [EmailAddress(ErrorMessage="Invalid email address format")]
        public string Email { get; set; }

        public string Telephone { get; set; }

        public string Mobile { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string Town { get; set; }

        public string Postcode { get; set; }

        public string County { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Returns every failure found, or an empty list when the model is valid. Email gets either
        /// the required message or the format message, never both. The first-name entry uses the
        /// label "First name" rather than the property name.
        /// </summary>
        public IEnumerable<DataValidation> Validate()
        {
            var results = new List<DataValidation>();
            if (string.IsNullOrEmpty(Title)) results.Add(new DataValidation("Title", "Title is a required field"));
            if (string.IsNullOrEmpty(FirstName)) results.Add(new DataValidation("First name", "First name is a required field"));
            if (string.IsNullOrEmpty(Surname)) results.Add(new DataValidation("Surname", "Surname is a required field"));

            if (string.IsNullOrEmpty(Email))
            {
                results.Add(new DataValidation("Email", "Email is a required field"));
            }
            else
            {
                if (!IsValidEmail(Email)) results.Add(new DataValidation("Email", "The email address is not valid"));
            }

            return results;

        }

        /// <summary>
        /// MailAddress throws on text it cannot parse, which becomes false. Comparing Address to
        /// the input also rejects forms that MailAddress accepts but rewrites, such as a display
        /// name followed by an address in angle brackets.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The first line is Title, FirstName and Surname, trimmed and space-joined. Then come the
        /// non-empty parts in the order company, address lines, town, county, postcode; Country and
        /// the phone numbers are left out.
        /// </summary>
        public List<string> GetAddress()
        {
            var list = new List<string>();
            // A null Title, FirstName or Surname makes Trim throw before anything is added, so the
            // caller gets an empty list.
            try
            {
                list.Add($"{Title.Trim()} {FirstName.Trim()} {Surname.Trim()}");
                AddAddressItem(list, CompanyName);
                AddAddressItem(list, AddressLine1);
                AddAddressItem(list, AddressLine2);
                AddAddressItem(list, Town);
                AddAddressItem(list, County);
                AddAddressItem(list, Postcode);
            }
            catch { }

            return list;
        }

        /// <summary>
        /// Null or empty values are skipped, but a value of only spaces passes the check and adds
        /// an empty line.
        /// </summary>
        private void AddAddressItem(List<string> lst, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                lst.Add(value.Trim());
            }
        }
    }
}
