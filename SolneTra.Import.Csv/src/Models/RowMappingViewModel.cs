using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using SolneTra.Common.UI.Extensions;

namespace SolneTra.Import.Csv.Models
{
    /// <summary>
    /// One CSV column and the value it is mapped to; a first-row text equal to a mapping's
    /// description (e.g. a "Box 1" header) preselects that mapping, anything else starts unmapped.
    /// </summary>
    internal class RowMappingViewModel : PropertyChangedBase
    {
        private MappingOption selectedMapping;

        public RowMappingViewModel(int columnIndex, string firstRowCellText)
        {
            ColumnIndex = columnIndex;
            Mappings = Enum.GetValues(typeof(VatPeriodMappingId)).Cast<VatPeriodMappingId>()
                .Select(x => new MappingOption { MappingId = x, Description = x.GetDescription() }).ToList();
            SelectedMapping = Mappings.FirstOrDefault(x => string.Equals(x.Description, firstRowCellText?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? Mappings[0];
        }

        public int ColumnIndex { get; }

        public List<MappingOption> Mappings { get; }

        public MappingOption SelectedMapping
        {
            get => selectedMapping;
            set
            {
                selectedMapping = value ?? Mappings[0];
                NotifyOfPropertyChange(() => SelectedMapping);
            }
        }
    }

    internal class MappingOption
    {
        public VatPeriodMappingId MappingId { get; set; }
        public string Description { get; set; }
    }
}
