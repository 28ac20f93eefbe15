// Stand-in for LiveCharts.Wpf's PieSeries, with only what SolneTra's callers set
// (SolneTra.PracticeStats PracticeStatsViewModel): Title, Values, DataLabels and Fill. It holds them and draws nothing.
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class PieSeries : ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public bool DataLabels { get; set; }

        public Brush Fill { get; set; }
    }
}
