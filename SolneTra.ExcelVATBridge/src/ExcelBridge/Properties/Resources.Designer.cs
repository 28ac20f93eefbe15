namespace SolneTra.ExcelVATBridge.Properties
{
    using System.Drawing;

    /// <summary>
    /// The ribbon buttons' images; blank 32×32 placeholders.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap Upload32 => new Bitmap(32, 32);

        internal static Bitmap support => new Bitmap(32, 32);

        internal static Bitmap product => new Bitmap(32, 32);
    }
}
