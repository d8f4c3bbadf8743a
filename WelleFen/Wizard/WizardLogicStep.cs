/*
 * Base for wizard steps: each step exposes navigation flags and a Next-button caption whose
 * setters raise change events, and validates itself either directly or on a background thread.
 * ValidateAsync wraps the step in WizardLogicStepValidateThread, whose thread procedure runs
 * Validate and hands the outcome to the callback. Enter and Leave events bracket the time a step
 * is active.
 */
using System;
using System.Threading;

namespace WelleFen.Wizard
{
    /// <summary>
    /// Carries a step and a callback into the parameterless thread procedure that ValidateAsync
    /// starts.
    /// </summary>
    class WizardLogicStepValidateThread
    {
        private readonly Action<Boolean> _callback;
        private readonly WizardLogicStep _step;

        public WizardLogicStepValidateThread(WizardLogicStep step, Action<Boolean> callback)
        {
            this._step = step;
            this._callback = callback;
        }

        public void ThreadProc()
        {
            var result = false;
            try
            {
                result = this._step.Validate();
            }
            catch (Exception)
            {
                // A Validate that throws counts as not valid, instead of ending the program.
                result = false;
            }
            finally
            {
                // The callback runs on the validation thread, not the UI thread, and is still
                // reached after an exception, with false.
                if (this._callback != null)
                    this._callback(result);
            }
        }
    }

    abstract class WizardLogicStep
    {
        protected WizardLogicStep(WizardLogic logic)
        {
            this.WizardLogic = logic;
        }

        public event EventHandler TitleNextChanged;
        public event EventHandler AllowNextChanged;
        public event EventHandler AllowPreviousChanged;
        public event EventHandler AllowCancelChanged;

        public event EventHandler Enter;
        public event EventHandler Leave;

        protected WizardLogic WizardLogic { get; set; }


        protected virtual void OnTitleNextChanged()
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot turn it null.
            var handler = this.TitleNextChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnAllowNextChanged()
        {
            var handler = this.AllowNextChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnAllowPreviousChanged()
        {
            var handler = this.AllowPreviousChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnAllowCancelChanged()
        {
            var handler = this.AllowCancelChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }


        public abstract String Title { get; }
        public abstract String Description { get; }

        public WizardPanel Panel {get; set;}

        /// <summary>
        /// Starts false, so Next stays disabled until a step enables it; Previous and Cancel start
        /// enabled.
        /// </summary>
        private Boolean _allowNext;
        public Boolean AllowNext
        {
            get { return _allowNext; }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                this._allowNext = value;
                this.OnAllowNextChanged();
            }
        }

        private Boolean _allowPrevious = true;
        public Boolean AllowPrevious
        {
            get { return _allowPrevious; }
            set
            {
                this._allowPrevious = value;
                this.OnAllowPreviousChanged();
            }
        }

        private Boolean _allowCancel = true;
        public Boolean AllowCancel
        {
            get { return _allowCancel; }
            set
            {
                this._allowCancel = value;
                this.OnAllowCancelChanged();
            }
        }



        /// <summary>
        /// The default caption comes from the localized resources until a step sets its own.
        /// </summary>
        private String _titleNext = Localization.WizardLogicStepButtonNext;
        public String TitleNext
        {
            get { return _titleNext; }
            set 
            {
                this._titleNext = value;
                this.OnTitleNextChanged();
            }
        }



        public void ValidateAsync(Action<Boolean> callback)
        {
            var t = new Thread(new WizardLogicStepValidateThread(this, callback).ThreadProc);
            t.Name = "Validate-Thread [" + this.GetType().Name + "]";
            // A background thread does not keep the process alive if the program exits while
            // Validate is still running.
            t.IsBackground = true;
            t.Start();
        }

        public abstract bool Validate();

        public virtual void OnEnter()
        {
            var handler = this.Enter;
            if (handler != null)
                handler(this, EventArgs.Empty);
            // Raised on entry so a listener picks up this step's caption even if TitleNext was set
            // before anyone subscribed.
            OnTitleNextChanged();
        }
        public virtual void OnLeave()
        {
            var handler = this.Leave;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
