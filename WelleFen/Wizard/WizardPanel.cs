/*
 * Blank 616 by 446 user control that a step can expose through its Panel property; Dispose
 * releases the components container only when it has been created.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace WelleFen.Wizard
{
    class WizardPanel : UserControl
    {
        private System.ComponentModel.Container components;

        public WizardPanel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WizardPanel
            // 
            this.Name = "WizardPanel";
            this.Size = new System.Drawing.Size(616, 446);
            this.ResumeLayout(false);

        }
    }
}
