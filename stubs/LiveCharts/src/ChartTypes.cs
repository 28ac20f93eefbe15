// Stand-in for the LiveCharts package's non-visual types, with only what SolneTra's callers use
// (SolneTra.PracticeStats PracticeStatsViewModel): a SeriesCollection filled with series, ChartValues<T> built with
// a collection initialiser, and the ChartPoint handed to a slice click, whose SeriesView.Title is read.
// It holds the values set on it and computes nothing.
using System.Collections;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>A series as a chart sees it; callers read its Title.</summary>
    public interface ISeriesView
    {
        string Title { get; }
    }

    /// <summary>The values of one series.</summary>
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    /// <summary>A clicked point: the series it belongs to.</summary>
    public class ChartPoint
    {
        public ISeriesView SeriesView { get; set; }
    }
}
