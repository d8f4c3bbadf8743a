namespace WelleFen.Wizard.Steps
{
    /// <summary>
    /// The step behind DisclaimerPanel, which comes from another version of the wizard and is not
    /// part of this one's list of steps.
    /// </summary>
    class DisclaimerStep : WizardLogicStep
    {
        private bool _accepted;

        public DisclaimerStep(WizardLogic logic) : base(logic)
        {
        }

        /// <summary>
        /// Next is allowed only while the disclaimer is accepted.
        /// </summary>
        public bool Accepted
        {
            get { return _accepted; }
            set
            {
                _accepted = value;
                AllowNext = value;
            }
        }

        public override string Title
        {
            get { return Localization.DisclaimerStepTitle; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override bool Validate()
        {
            return Accepted;
        }
    }
}
