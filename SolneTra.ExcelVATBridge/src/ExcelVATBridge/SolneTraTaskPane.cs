/*
 * Builds one labelled text box per mapped field and copies values between those boxes and a
 * BoxConfigModel by reflection, field by field.
 */
namespace SolneTra.ExcelVATBridge
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// The mapping pane: the cells holding the VAT registration number, the period end and boxes 1-9.
    /// </summary>
    public class SolneTraTaskPane : UserControl
    {
        /// <summary>
        /// Each entry must match a string property name of BoxConfigModel exactly, since GetModel
        /// and SetConfiguation look properties up by these names. The order sets the rows of the
        /// pane.
        /// </summary>
        private static readonly string[] Fields = { "VRN", "PeriodEnd", "Box1", "Box2", "Box3", "Box4", "Box5", "Box6", "Box7", "Box8", "Box9" };
        private readonly Dictionary<string, TextBox> cells = new Dictionary<string, TextBox>();

        public SolneTraTaskPane()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            foreach (var field in Fields)
            {
                // 'Box3'.Substring(3) gives '3', so the label becomes 'Box 3 cell'.
                var label = field == "VRN" ? "VAT registration number" : field == "PeriodEnd" ? "Period end" : "Box " + field.Substring(3);
                table.Controls.Add(new Label { Text = label + " cell", AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(this.cells[field] = new TextBox { Name = field, Width = 80 });
            }

            this.Controls.Add(table);
        }

        public BoxConfigModel GetModel()
        {
            var model = new BoxConfigModel();
            foreach (var field in Fields)
                typeof(BoxConfigModel).GetProperty(field).SetValue(model, this.cells[field].Text.Trim());
            return model;
        }

        public void SetConfiguation(BoxConfigModel model)
        {
            foreach (var field in Fields)
                this.cells[field].Text = (string)typeof(BoxConfigModel).GetProperty(field).GetValue(model);
        }
    }
}
