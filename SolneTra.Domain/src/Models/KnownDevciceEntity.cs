/*
 * Maps KnownDevcice rows keyed by device name. Each row holds a device id, a security code, the
 * address in EmailSentTo and a nullable registration date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneTra.Domain.Models
{
    [Table("KnownDevcice")]
    public class KnownDevciceEntity
    {
        [Key]
        public string DeviceName { get; set; }
        public DateTime? DateRegistered { get; set; }
        public string SecurityCode { get; set; }
        public string EmailSentTo { get; set; }
        public string DeviceId { get; set; }
    }
}
