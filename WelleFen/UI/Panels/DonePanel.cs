/*
 * Final wizard page showing two resource-driven labels and a confirmation image. It holds the
 * DoneStep it was built for but has no event handlers, so its content is fixed once
 * InitializeComponent has run.
 */
using WelleFen.Wizard.Steps;
using WelleFen.Wizard;
namespace WelleFen.UI.Panels
{
    #region Using Directives

    using System.Windows.Forms;

    #endregion Using Directives

    internal class DonePanel : WizardPanel
    {
        #region Fields

        private System.ComponentModel.Container components;
        private Label label11;
        private Label label12;
        private PictureBox pictureBox1;
        private DoneStep _step;

        #endregion Fields

        #region Constructors

        public DonePanel(DoneStep step)
        {
            this.InitializeComponent();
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

        /// <summary>
        /// BeginInit and EndInit around the picture box defer its initialization until all its
        /// properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DonePanel));
            this.label12 = new Label();
            this.label11 = new Label();
            this.pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.ImageKey = DoWorkLocalization.TimeoutError;
            this.label12.Name = "label12";
            //
            // label11
            //
            resources.ApplyResources(this.label11, "label11");
            this.label11.ImageKey = DoWorkLocalization.TimeoutError;
            this.label11.Name = "label11";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::WelleFen.Properties.Resources.Okay1;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // DonePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Name = "DonePanel";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion Methods
    }
}
