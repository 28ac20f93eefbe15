/*
 * Holds a VAT registration number, a period end and nine box values, all as strings, and checks
 * whether enough of them are filled in.
 */
namespace SolneTra.ExcelVATBridge
{
    public class BoxConfigModel
    {
        public string VRN { get; set; }

        public string PeriodEnd { get; set; }

        public string Box1 { get; set; }

        public string Box2 { get; set; }

        public string Box3 { get; set; }

        public string Box4 { get; set; }

        public string Box5 { get; set; }

        public string Box6 { get; set; }

        public string Box7 { get; set; }

        public string Box8 { get; set; }

        public string Box9 { get; set; }

        public bool HasAllData()
        {
            // True only when VRN and PeriodEnd are both non-empty and at least one of Box1 to Box9
            // is non-empty; e.g. VRN, PeriodEnd and only Box5 set gives true, while nine boxes
            // without PeriodEnd gives false.
            return !string.IsNullOrEmpty(this.VRN) && !string.IsNullOrEmpty(this.PeriodEnd) && (
                !string.IsNullOrEmpty(this.Box1) ||
                !string.IsNullOrEmpty(this.Box2) ||
                !string.IsNullOrEmpty(this.Box3) ||
                !string.IsNullOrEmpty(this.Box4) ||
                !string.IsNullOrEmpty(this.Box5) ||
                !string.IsNullOrEmpty(this.Box6) ||
                !string.IsNullOrEmpty(this.Box7) ||
                !string.IsNullOrEmpty(this.Box8) ||
                !string.IsNullOrEmpty(this.Box9));
        }
    }
}
