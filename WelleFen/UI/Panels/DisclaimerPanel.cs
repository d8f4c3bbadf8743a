/*
 * Shows a read-only rich-text disclaimer and records acceptance in the DisclaimerStep. The step
 * counts as accepted only while the text in the accept box equals one of two localized
 * acknowledgment strings. The constructor loads the disclaimer from an embedded resource and
 * prefers the copy in the satellite assembly.
 */
using System.Windows.Forms;

namespace WelleFen.UI.Panels
{
    #region Using Directives

    using System;
    using System.Globalization;

    using WelleFen.Wizard;
    using WelleFen.Wizard.Steps;

    #endregion Using Directives

    internal class DisclaimerPanel : WizardPanel
    {
        #region Fields

        private System.ComponentModel.Container components;
        private Label label1;
        private Label label11;
        private RichTextBox richTextBox1;
        private TextBox textBoxAccept;

        private readonly DisclaimerStep _step;

        #endregion Fields

        #region Constructors

        public DisclaimerPanel(DisclaimerStep step)
        {
            this.InitializeComponent();

            // Loads the RTF from the main assembly first as a fallback. It is then replaced by the
            // copy in the satellite assembly for the parent of the current UI culture. If that
            // lookup throws, the fallback stream is kept. The stream not loaded and the loaded one
            // are both disposed.
            System.IO.Stream stream = typeof(DisclaimerPanel).Assembly.GetManifestResourceStream("WelleFen.UI.Panels.DisclaimerRENVILIA.rtf");
            try
            {
                var satellite = typeof(DisclaimerPanel).Assembly.GetSatelliteAssembly(CultureInfo.CurrentUICulture.Parent).GetManifestResourceStream("WelleFen.UI.Panels.DisclaimerRENVILIA.rtf");
                stream?.Dispose();
                stream = satellite;
            }
            catch
            {
            }

            // LoadFile reads the whole stream while the using block still holds it open, and the
            // stream is disposed right after.
            using (stream)
                this.richTextBox1.LoadFile(stream, RichTextBoxStreamType.RichText);

            this._step = step;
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DisclaimerPanel));
            this.textBoxAccept = new TextBox();
            this.label1 = new Label();
            this.label11 = new Label();
            this.richTextBox1 = new RichTextBox();
            this.SuspendLayout();
            // 
            // textBoxAccept
            // 
            this.textBoxAccept.CharacterCasing = CharacterCasing.Upper;
            resources.ApplyResources(this.textBoxAccept, "textBoxAccept");
            this.textBoxAccept.Name = "textBoxAccept";
            this.textBoxAccept.TextChanged += this.textBoxAccept_TextChanged;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // label11
            //
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // richTextBox1
            // 
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.TabStop = false;
            // 
            // DisclaimerPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.textBoxAccept);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label11);
            this.Name = "DisclaimerPanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Accepted is recomputed on every change, so editing the text away from a match sets it
        /// back to false. string.Equals is ordinal and case-sensitive, and CharacterCasing.Upper
        /// turns typed letters to upper case. Typing can therefore match only an acknowledgment
        /// string that is in upper case.
        /// </summary>
        private void textBoxAccept_TextChanged(object sender, EventArgs e)
        {
            if (this.textBoxAccept.Text.Equals(Localization.DisclaimerPanelAck) || this.textBoxAccept.Text.Equals(Localization.DisclaimerPanelAck2))
                this._step.Accepted = true;
            else
                this._step.Accepted = false;
        }

        #endregion Methods
    }
}
