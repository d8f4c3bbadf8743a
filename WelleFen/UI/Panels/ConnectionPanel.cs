/*
 * Lets the user enter a TCP host name and pick a bus address, and keeps both in the ConnectionStep
 * passed to the constructor. Edits go straight into the step through the TextChanged and
 * SelectedIndexChanged handlers. The step's Enter event copies the step's current values back into
 * the controls, which fires those same handlers and writes the same values back.
 */
namespace WelleFen.UI.Panels
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Windows.Forms;

    using WelleFen.Wizard;
    using WelleFen.Wizard.Steps;

    #endregion Using Directives

    internal class ConnectionPanel : WizardPanel
    {
        #region Fields

        private ComboBox comboBoxBusAddress;

        private System.ComponentModel.Container components;

        private GroupBox groupBox1;

        private Label label11;

        private Label label12;

        private Label labelBusAddress;

        private Label labelHostName;

        private Label labelTcpInfo;

        private TextBox textBoxHostName;

        private readonly ConnectionStep _step;

        #endregion Fields

        #region Constructors

        public ConnectionPanel(ConnectionStep step)
        {
            this.InitializeComponent();

            this._step = step;
            this._step.Enter += this.Step_Enter;

            // The list holds the strings 1 to 220 followed by 255, 221 entries in all. Every entry
            // fits in a byte, so the parse in the selection handler cannot overflow. Invariant
            // culture keeps the text identical to what Step_Enter produces for its lookup.
            for (int i = 1; i <= 220; i++)
                this.comboBoxBusAddress.Items.Add(i.ToString(CultureInfo.InvariantCulture));
            this.comboBoxBusAddress.Items.Add(255.ToString(CultureInfo.InvariantCulture));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionPanel));
            this.groupBox1 = new GroupBox();
            this.labelTcpInfo = new Label();
            this.comboBoxBusAddress = new ComboBox();
            this.textBoxHostName = new TextBox();
            this.labelHostName = new Label();
            this.labelBusAddress = new Label();
            this.label12 = new Label();
            this.label11 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelTcpInfo);
            this.groupBox1.Controls.Add(this.comboBoxBusAddress);
            this.groupBox1.Controls.Add(this.textBoxHostName);
            this.groupBox1.Controls.Add(this.labelHostName);
            this.groupBox1.Controls.Add(this.labelBusAddress);
            this.groupBox1.FlatStyle = FlatStyle.System;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // labelTcpInfo
            // 
            resources.ApplyResources(this.labelTcpInfo, "labelTcpInfo");
            this.labelTcpInfo.Name = "labelTcpInfo";
            // 
            // comboBoxBusAddress
            // 
            this.comboBoxBusAddress.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxBusAddress, "comboBoxBusAddress");
            this.comboBoxBusAddress.Name = "comboBoxBusAddress";
            this.comboBoxBusAddress.SelectedIndexChanged += this.comboBoxBusAddress_SelectedIndexChanged;
            // 
            // textBoxHostName
            // 
            resources.ApplyResources(this.textBoxHostName, "textBoxHostName");
            this.textBoxHostName.Name = "textBoxHostName";
            this.textBoxHostName.TextChanged += this.textBoxHostName_TextChanged;
            // 
            // labelHostName
            // 
            resources.ApplyResources(this.labelHostName, "labelHostName");
            this.labelHostName.Name = "labelHostName";
            // 
            // labelBusAddress
            // 
            resources.ApplyResources(this.labelBusAddress, "labelBusAddress");
            this.labelBusAddress.Name = "labelBusAddress";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            //
            // label11
            //
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // ConnectionPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Name = "ConnectionPanel";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void textBoxHostName_TextChanged(object sender, EventArgs e)
        {
            this._step.TcpHostName = this.textBoxHostName.Text;
        }

        private void comboBoxBusAddress_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the selected string back into the step's byte address, e.g. the entry "17"
            // stores 17.
            this._step.TcpBusAddress = byte.Parse(this.comboBoxBusAddress.SelectedItem.ToString());
        }

        private void Step_Enter(object sender, EventArgs e)
        {
            this.textBoxHostName.Text = this._step.TcpHostName;
            // Selection is by string value, so an item is matched only when the step's address is
            // one of the listed entries.
            this.comboBoxBusAddress.SelectedItem = this._step.TcpBusAddress.ToString(CultureInfo.InvariantCulture);
        }

        #endregion Methods
    }
}
