/*
 * Displays the inverter's current versions next to the versions in the update, each as a two-part
 * hexadecimal string, and uses icons to show whether the update raises or lowers the version.
 * Construction only substitutes text in the warning label. Every value comes from the InfoStep
 * when its Enter event fires. Step_Enter then rewrites all six version boxes, the visibility of
 * the Pssb group boxes, both version icons and the second warning. The panel never writes back to
 * the step.
 */
using System.Drawing;
namespace WelleFen.UI.Panels
{
    #region Using Directives

    using System;
    using System.Windows.Forms;

    using WelleFen.Tools;
    using WelleFen.Wizard;
    using WelleFen.Wizard.Steps;

    #endregion Using Directives

    internal class InfoPanel : WizardPanel
    {
        #region Fields

        private GroupBox groupBoxInverter;
        private GroupBox groupBoxPssb;
        private GroupBox groupBoxPssbUpdate;
        private GroupBox groupBoxUpdate;
        private System.ComponentModel.Container components;
        private Label label1;
        private Label label11;
        private Label label12;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label labelWarning;
        private Label labelWarning2;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBoxPssbVersion;
        private PictureBox pictureBoxVersion;
        private TextBox textBoxInverterVersionFw;
        private TextBox textBoxInverterVersionPssb;
        private TextBox textBoxInverterVersionUi;
        private TextBox textBoxUpdateVersionFw;
        private TextBox textBoxUpdateVersionPssb;
        private TextBox textBoxUpdateVersionUi;
        private readonly InfoStep _step;

        #endregion Fields

        #region Constructors

        public InfoPanel(InfoStep step)
        {
            this.InitializeComponent();
            // Fills the ##TOOL## and ##PORTAL## placeholders in the warning text. This has to
            // follow InitializeComponent, which sets that text from resources.
            this.labelWarning.Text = this.labelWarning.Text.Replace("##TOOL##", "SOLDERA Solar App").Replace("##PORTAL##", "SOLDERA-Solar-Portal");

            this._step = step;
            // Subscribing here makes the panel refresh each time the step raises Enter.
            this._step.Enter += this.Step_Enter;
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

        /// <summary>
        /// Two group boxes hold the inverter's versions and two hold the update's versions. Each
        /// Pssb text box sits in a group box of its own, so Step_Enter can hide it as a unit.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoPanel));
            this.label12 = new Label();
            this.label11 = new Label();
            this.groupBoxInverter = new GroupBox();
            this.textBoxInverterVersionFw = new TextBox();
            this.label2 = new Label();
            this.textBoxInverterVersionUi = new TextBox();
            this.label1 = new Label();
            this.textBoxInverterVersionPssb = new TextBox();
            this.label5 = new Label();
            this.groupBoxUpdate = new GroupBox();
            this.pictureBoxVersion = new PictureBox();
            this.textBoxUpdateVersionFw = new TextBox();
            this.label3 = new Label();
            this.textBoxUpdateVersionUi = new TextBox();
            this.label4 = new Label();
            this.textBoxUpdateVersionPssb = new TextBox();
            this.label6 = new Label();
            this.labelWarning = new Label();
            this.pictureBox1 = new PictureBox();
            this.labelWarning2 = new Label();
            this.pictureBox2 = new PictureBox();
            this.groupBoxPssb = new GroupBox();
            this.groupBoxPssbUpdate = new GroupBox();
            this.pictureBoxPssbVersion = new PictureBox();
            this.groupBoxInverter.SuspendLayout();
            this.groupBoxUpdate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVersion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBoxPssb.SuspendLayout();
            this.groupBoxPssbUpdate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPssbVersion)).BeginInit();
            this.SuspendLayout();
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
            // groupBoxInverter
            // 
            this.groupBoxInverter.Controls.Add(this.textBoxInverterVersionFw);
            this.groupBoxInverter.Controls.Add(this.label2);
            this.groupBoxInverter.Controls.Add(this.textBoxInverterVersionUi);
            this.groupBoxInverter.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBoxInverter, "groupBoxInverter");
            this.groupBoxInverter.Name = "groupBoxInverter";
            this.groupBoxInverter.TabStop = false;
            // 
            // textBoxInverterVersionFw
            // 
            resources.ApplyResources(this.textBoxInverterVersionFw, "textBoxInverterVersionFw");
            this.textBoxInverterVersionFw.Name = "textBoxInverterVersionFw";
            this.textBoxInverterVersionFw.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBoxInverterVersionUi
            // 
            resources.ApplyResources(this.textBoxInverterVersionUi, "textBoxInverterVersionUi");
            this.textBoxInverterVersionUi.Name = "textBoxInverterVersionUi";
            this.textBoxInverterVersionUi.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxInverterVersionPssb
            // 
            resources.ApplyResources(this.textBoxInverterVersionPssb, "textBoxInverterVersionPssb");
            this.textBoxInverterVersionPssb.Name = "textBoxInverterVersionPssb";
            this.textBoxInverterVersionPssb.ReadOnly = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // groupBoxUpdate
            // 
            this.groupBoxUpdate.Controls.Add(this.pictureBoxVersion);
            this.groupBoxUpdate.Controls.Add(this.textBoxUpdateVersionFw);
            this.groupBoxUpdate.Controls.Add(this.label3);
            this.groupBoxUpdate.Controls.Add(this.textBoxUpdateVersionUi);
            this.groupBoxUpdate.Controls.Add(this.label4);
            resources.ApplyResources(this.groupBoxUpdate, "groupBoxUpdate");
            this.groupBoxUpdate.Name = "groupBoxUpdate";
            this.groupBoxUpdate.TabStop = false;
            // 
            // pictureBoxVersion
            // 
            this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.UpgradeVersion;
            resources.ApplyResources(this.pictureBoxVersion, "pictureBoxVersion");
            this.pictureBoxVersion.Name = "pictureBoxVersion";
            this.pictureBoxVersion.TabStop = false;
            // 
            // textBoxUpdateVersionFw
            // 
            resources.ApplyResources(this.textBoxUpdateVersionFw, "textBoxUpdateVersionFw");
            this.textBoxUpdateVersionFw.Name = "textBoxUpdateVersionFw";
            this.textBoxUpdateVersionFw.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBoxUpdateVersionUi
            // 
            resources.ApplyResources(this.textBoxUpdateVersionUi, "textBoxUpdateVersionUi");
            this.textBoxUpdateVersionUi.Name = "textBoxUpdateVersionUi";
            this.textBoxUpdateVersionUi.ReadOnly = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBoxUpdateVersionPssb
            // 
            resources.ApplyResources(this.textBoxUpdateVersionPssb, "textBoxUpdateVersionPssb");
            this.textBoxUpdateVersionPssb.Name = "textBoxUpdateVersionPssb";
            this.textBoxUpdateVersionPssb.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // labelWarning
            // 
            this.labelWarning.ForeColor = Color.Red;
            resources.ApplyResources(this.labelWarning, "labelWarning");
            this.labelWarning.Name = "labelWarning";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::WelleFen.Properties.Resources.Info;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // labelWarning2
            // 
            this.labelWarning2.ForeColor = Color.Red;
            resources.ApplyResources(this.labelWarning2, "labelWarning2");
            this.labelWarning2.Name = "labelWarning2";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::WelleFen.Properties.Resources.Warning;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // groupBoxPssb
            // 
            this.groupBoxPssb.Controls.Add(this.textBoxInverterVersionPssb);
            this.groupBoxPssb.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBoxPssb, "groupBoxPssb");
            this.groupBoxPssb.Name = "groupBoxPssb";
            this.groupBoxPssb.TabStop = false;
            // 
            // groupBoxPssbUpdate
            // 
            this.groupBoxPssbUpdate.Controls.Add(this.pictureBoxPssbVersion);
            this.groupBoxPssbUpdate.Controls.Add(this.textBoxUpdateVersionPssb);
            this.groupBoxPssbUpdate.Controls.Add(this.label6);
            resources.ApplyResources(this.groupBoxPssbUpdate, "groupBoxPssbUpdate");
            this.groupBoxPssbUpdate.Name = "groupBoxPssbUpdate";
            this.groupBoxPssbUpdate.TabStop = false;
            // 
            // pictureBoxPssbVersion
            // 
            this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.UpgradeVersion;
            resources.ApplyResources(this.pictureBoxPssbVersion, "pictureBoxPssbVersion");
            this.pictureBoxPssbVersion.Name = "pictureBoxPssbVersion";
            this.pictureBoxPssbVersion.TabStop = false;
            // 
            // InfoPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxPssbUpdate);
            this.Controls.Add(this.groupBoxPssb);
            this.Controls.Add(this.labelWarning2);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.labelWarning);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBoxUpdate);
            this.Controls.Add(this.groupBoxInverter);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Name = "InfoPanel";
            this.groupBoxInverter.ResumeLayout(false);
            this.groupBoxInverter.PerformLayout();
            this.groupBoxUpdate.ResumeLayout(false);
            this.groupBoxUpdate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVersion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBoxPssb.ResumeLayout(false);
            this.groupBoxPssb.PerformLayout();
            this.groupBoxPssbUpdate.ResumeLayout(false);
            this.groupBoxPssbUpdate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPssbVersion)).EndInit();
            this.ResumeLayout(false);
        }

        private void Step_Enter(object sender, EventArgs e)
        {
            // Splits the value into the part above the low byte and the low byte, and prints each
            // as at least two upper-case hex digits. For example, 0x0312 gives 3 and 0x12, shown
            // as "03.12", and 0x1A05 becomes "1A.05".
            this.textBoxInverterVersionUi.Text = "{0:X2}.{1:X2}".FormatWith(this._step.InverterVersionUi >> 8, this._step.InverterVersionUi & 0xFF);
            this.textBoxInverterVersionFw.Text = "{0:X2}.{1:X2}".FormatWith(this._step.InverterVersionFw >> 8, this._step.InverterVersionFw & 0xFF);
            // This value and the three update values may be null, in which case the box shows
            // "---". The shift and mask are lifted nullable operations and are applied only after
            // the null check.
            this.textBoxInverterVersionPssb.Text = this._step.InverterVersionPssb == null ? "---" : "{0:X2}.{1:X2}".FormatWith(this._step.InverterVersionPssb >> 8, this._step.InverterVersionPssb & 0xFF);
            this.textBoxUpdateVersionUi.Text = this._step.UpdateVersionUi == null ? "---" : "{0:X2}.{1:X2}".FormatWith(this._step.UpdateVersionUi >> 8, this._step.UpdateVersionUi & 0xFF);
            this.textBoxUpdateVersionFw.Text = this._step.UpdateVersionFw == null ? "---" : "{0:X2}.{1:X2}".FormatWith(this._step.UpdateVersionFw >> 8, this._step.UpdateVersionFw & 0xFF);
            this.textBoxUpdateVersionPssb.Text = this._step.UpdateVersionPssb == null ? "---" : "{0:X2}.{1:X2}".FormatWith(this._step.UpdateVersionPssb >> 8, this._step.UpdateVersionPssb & 0xFF);
            // Both Pssb group boxes are shown or hidden together, following PssbAvailable.
            if (this._step.PssbAvailable)
            {
                this.groupBoxPssb.Visible = true;
                this.groupBoxPssbUpdate.Visible = true;
            }
            else
            {
                this.groupBoxPssb.Visible = false;
                this.groupBoxPssbUpdate.Visible = false;
            }

            // Only Upgrade and Downgrade make the version icon visible. Same, Beta and None hide
            // it, so the image they assign is not displayed. A value with no case here leaves the
            // icon as the previous Enter left it.
            switch (this._step.UpdateType)
            {
                case WelleFen.Wizard.Steps.UpdateType.Upgrade:
                    this.pictureBoxVersion.Visible = true;
                    this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.UpgradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Same:
                    this.pictureBoxVersion.Visible = false;
                    this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.SameVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Downgrade:
                    this.pictureBoxVersion.Visible = true;
                    this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Beta:
                    this.pictureBoxVersion.Visible = false;
                    this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.None:
                    this.pictureBoxVersion.Visible = false;
                    this.pictureBoxVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;
            }

            // The Pssb icon follows the same mapping, driven by UpdateTypePssb.
            switch (this._step.UpdateTypePssb)
            {
                case WelleFen.Wizard.Steps.UpdateType.Upgrade:
                    this.pictureBoxPssbVersion.Visible = true;
                    this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.UpgradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Same:
                    this.pictureBoxPssbVersion.Visible = false;
                    this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.SameVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Downgrade:
                    this.pictureBoxPssbVersion.Visible = true;
                    this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.Beta:
                    this.pictureBoxPssbVersion.Visible = false;
                    this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;

                case WelleFen.Wizard.Steps.UpdateType.None:
                    this.pictureBoxPssbVersion.Visible = false;
                    this.pictureBoxPssbVersion.Image = global::WelleFen.Properties.Resources.DowngradeVersion;
                    break;
            }
            // The warning icon and the second warning text are hidden together when OnlyUiUpdate
            // is set, and shown otherwise.
            this.pictureBox2.Visible = !this._step.OnlyUiUpdate;
            this.labelWarning2.Visible = !this._step.OnlyUiUpdate;
        }

        #endregion Methods
    }
}
