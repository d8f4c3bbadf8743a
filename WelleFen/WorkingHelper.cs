/*
 * Lets worker code drive a WorkingForm from any thread: every call into the form is marshalled
 * through the main form's Invoke, which blocks until the form's thread has run it.
 */
using LightCore;
using System;
using System.Windows.Forms;

namespace WelleFen
{
    class WorkingHelper : IDisposable
    {
        public WorkingHelper(IContainer container, Boolean cancelable = false)
        {
            this._container = container;
            this._container.Resolve<MainForm>().Invoke(new Action(() =>
            {
                this.workingForm = WorkingForm.Create(this._container, this, cancelable);
            })); 
        }

        private IContainer _container;

        private String workingInfo;

        /// <summary>
        /// The text is stored before the update, because UpdateInfo reads it back through
        /// GetWorkingInfo.
        /// </summary>
        public void SetWorkingInfo(String text)
        {
            this.workingInfo = text;
            this._container.Resolve<MainForm>().Invoke(new Action(() =>
            {
                this.workingForm.UpdateInfo();
            })); 
        }

        public String GetWorkingInfo()
        {
            return this.workingInfo;
        }

        private double workingProgress;

        public void SetWorkingProgress(double progress)
        {
            this.workingProgress = progress;
            this._container.Resolve<MainForm>().Invoke(new Action(() =>
            {
                this.workingForm.UpdateProgress();
            })); 
        }

        public double GetWorkingProgress()
        {
            return this.workingProgress;
        }

        private WorkingForm workingForm;

        /// <summary>
        /// Set by WorkingForm's Cancel button; this class never reads it.
        /// </summary>
        public Boolean Abort { get; set; }

        public void Dispose()
        {
            this._container.Resolve<MainForm>().Invoke(new Action(() =>
            {
                this.workingForm.Dispose();
            })); 
            // Cleared only after the synchronous Invoke has disposed the form.
            this.workingForm = null;
        }
    }
}
