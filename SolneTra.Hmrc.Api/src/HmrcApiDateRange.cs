/*
 * Holds a pair of date strings, set once by the constructor and read-only afterwards.
 */
namespace SolneTra.Hmrc.Api
{
    class HmrcApiDateRange
    {
        public HmrcApiDateRange(string from, string to)
        {
            From = from;
            To = to;
        }

        public string From { get; }
        public string To { get; }
    }
}
