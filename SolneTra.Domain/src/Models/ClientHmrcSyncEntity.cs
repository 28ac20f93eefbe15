/*
 * Maps the ClientHmrcSync table, which records a last sync time for each client, module type and
 * sync type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("ClientHmrcSync")]
    public class ClientHmrcSyncEntity
    {
        /// <summary>
        /// ClientId, ModuleType and SyncType, in Column Order, form the composite key, so each
        /// combination has at most one row.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int ClientId { get; set; }
        [Key]
        [Column(Order = 1)]
        public ModuleType ModuleType { get; set; }
        [Key]
        [Column(Order = 2)]
        public ClientHmrcSyncType SyncType { get; set; }
        public DateTime LastHmrcSync { get; set; }

    }
}
