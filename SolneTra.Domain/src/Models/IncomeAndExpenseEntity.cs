/*
 * Maps IncomeAndExpense rows: a dated amount with a deduction and a description, attached to a
 * source identified by SourceType and SourceId. IncomeExpenseType is stored as a plain int rather
 * than an enum.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Domain.Models
{
    [Table("IncomeAndExpense")]
    public class IncomeAndExpenseEntity : ISolneTraEntity
    {
        public int Id { get; set; }
        public SourceType SourceType { get; set; }
        public int SourceId { get; set; }
        public TransactionType TransactionType { get; set; }
        public int IncomeExpenseType { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal Deduction { get; set; }
    }
}
