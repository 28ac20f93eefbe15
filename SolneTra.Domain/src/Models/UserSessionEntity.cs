/*
 * Maps the UserSession table: a user id, email, machine name and IP address, with start and end
 * times.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("UserSession")]
    public class UserSessionEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Email { get; set; }
        public string MachineName { get; set; }
        public string IPAddress { get; set; }
        public DateTime SessionStart { get; set; }
        /// <summary>
        /// Non-nullable, so an unset end reads as DateTime.MinValue instead of null.
        /// </summary>
        public DateTime SessionEnd { get; set; }
    }
}
