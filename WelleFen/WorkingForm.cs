/*
 * Small progress window for a long operation: it is built through Create, owned by and centered
 * over the main form, and fed by a WorkingHelper. The helper's progress and info text are read
 * back on each Update call, and the Cancel button only sets the helper's Abort flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelleFen
{
    class WorkingForm : Form
    {
        private delegate WorkingForm WorkingFormCreateCallback(WorkingHelper helper);

        private System.Windows.Forms.ProgressBar progressBarInfo;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Button buttonCancel;

        private WorkingHelper helper;

        private WorkingForm(LightCore.IContainer container, WorkingHelper helper, bool cancelable)
        {
            InitializeComponent();

            pictureBox2.Image = Properties.Resources.DeviceEvravanSolarElectricSolderaFuture48;
            if (!cancelable)
            {
                buttonCancel.Visible = false;
                // Hiding the button leaves empty space, so the form shrinks by 30 pixels.
                Height -= 30;
            }

            this.helper = helper;

            MainForm owner = container.Resolve<MainForm>();
            // Centers over the owner: an owner at (100, 100) sized 800 by 600, with this form at
            // 400 by 200, gives (300, 300).
            Location = new Point(owner.Location.X + (owner.Size.Width - Size.Width) / 2, owner.Location.Y + (owner.Size.Height - Size.Height) / 2);
        }

        public static WorkingForm Create(LightCore.IContainer container, WorkingHelper helper, bool cancelable = false)
        {
            WorkingForm result = new WorkingForm(container, helper, cancelable);
            // Owned forms stay in front of their owner and close with it.
            container.Resolve<MainForm>().AddOwnedForm(result);
            result.Show();
            result.Refresh();
            return result;
        }

        public void UpdateProgress()
        {
            // Clamped to 0..100 for the progress bar: 150.7 truncates to 150 and becomes 100, and
            // -3.2 becomes -3 and then 0.
            int progress = (int)helper.GetWorkingProgress();
            if (progress > 100)
                progress = 100;
            if (progress < 0)
                progress = 0;
            progressBarInfo.Value = progress;
            Refresh();
        }

        public void UpdateInfo()
        {
            Text = helper.GetWorkingInfo();
            Refresh();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WorkingForm));
            this.progressBarInfo = new System.Windows.Forms.ProgressBar();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBarInfo
            // 
            resources.ApplyResources(this.progressBarInfo, "progressBarInfo");
            this.progressBarInfo.Name = "progressBarInfo";
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::WelleFen.Properties.Resources.UpdateAnimation;
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::WelleFen.Properties.Resources.DeviceEvravanSolarElectricSoldera;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::WelleFen.Properties.Resources.Computer;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // WorkingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBarInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WorkingForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Only the flag changes; the work stops only if it checks Abort.
            helper.Abort = true;
        }
    }
}
