/*
 * Walks a fixed list of four wizard steps with a one-based cursor and owns the WizardData they
 * share. The container and this logic are handed to each step at construction. Restart rebuilds
 * the list, resets the cursor and clears the data, and does so on the MainForm thread when that
 * form resolves.
 */
using System;
using System.Collections.Generic;
using WelleFen.Wizard.Steps;

namespace WelleFen.Wizard
{
    class WizardLogic
    {
        private readonly LightCore.IContainer _container;

        public WizardLogic(LightCore.IContainer container)
        {
            this._container = container;
            this._steps = new List<WizardLogicStep>() 
            { 
                new ConnectionStep(this._container, this), 
                new InfoStep(this._container, this), 
                new DoneStep(this), 
                new LastStep(this) 
            };
        }

        public Boolean Recovery { get; set; }
        public WizardData Data { get { return this._data; } }


        private List<WizardLogicStep> _steps;
        /// <summary>
        /// One-based: CurrentStep reads index _nextStep - 1, so the start value 1 means
        /// ConnectionStep.
        /// </summary>
        private Int32 _nextStep = 1;
        private WizardData _data = new WizardData();

        public WizardLogicStep CurrentStep { get { return this._steps[_nextStep - 1]; } }

        private void ObjectInvariant()
        {
        }

        public void GotoPrevious()
        {
            this._nextStep--;
        }

        /// <summary>
        /// Refuses to pass the last step: with four steps and _nextStep at 4 it returns false and
        /// leaves the cursor alone.
        /// </summary>
        public Boolean GotoNext()
        {
            if (_nextStep < this._steps.Count)
            {
                this._nextStep++;
                return true;
            }
            return false;
        }

        public void GotoLast()
        {
            this._nextStep = this._steps.Count;
        }

        public void Restart()
        {
            Action restart = () =>
            {
                this._steps = new List<WizardLogicStep>() 
                { 
                    new ConnectionStep(this._container, this), 
                    new InfoStep(this._container, this), 
                    new DoneStep(this), 
                    new LastStep(this) 
                };
                this._nextStep = 0;
                this.ClearData();
            };
            // Invoke runs the rebuild synchronously on the form's thread, so it cannot race with
            // UI code reading the steps.
            if (this._container.Resolve<MainForm>() != null)
                this._container.Resolve<MainForm>().Invoke(restart);
            else
                restart.Invoke();
        }

        public void ClearData()
        {
            this._data = new WizardData();
        }
    }
}
