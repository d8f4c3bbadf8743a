/*
 * Builds the wizard window in code and drives it from WizardLogic: ShowStep swaps in the current
 * step's panel, title and description, hooks the step's change events and refreshes the buttons.
 * Next runs the step's validation in the background, while a stopwatch and a 100 ms timer keep all
 * buttons disabled and feed the elapsed seconds into the Next caption. A true result calls
 * OnLeave, moves the logic forward and shows the new step. Previous moves back without validation,
 * and Cancel closes the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LightCore;
using WelleFen.Wizard;

namespace WelleFen
{
    /// <summary>
    /// The wizard window: the current step's panel, title and description, and the buttons that
    /// follow the step.
    /// </summary>
    class MainForm : Form
    {
        private readonly WizardLogic _logic;
        private readonly Label _labelTitle = new Label();
        private readonly Label _labelDescription = new Label();
        private readonly Panel _panelStep = new Panel();
        private readonly Button _buttonPrevious = new Button();
        private readonly Button _buttonNext = new Button();
        private readonly Button _buttonCancel = new Button();
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Runs only while a step validates; IsRunning disables all three buttons, and Elapsed
        /// fills the {0} of the Next caption.
        /// </summary>
        private readonly Stopwatch _validation = new Stopwatch();
        /// <summary>
        /// The step whose events are hooked; ShowStep unhooks it before switching, else an old step
        /// would keep calling UpdateButtons.
        /// </summary>
        private WizardLogicStep _step;

        public MainForm(IContainer container)
        {
            _logic = container.Resolve<WizardLogic>();

            Text = Application.ProductName;
            Icon = Properties.Resources.IconEvravanSolarElectricSolderaFuture;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // The 616-pixel-wide controls at x = 8 leave an 8-pixel margin on each side of the
            // 632-pixel client area.
            ClientSize = new Size(632, 560);

            _labelTitle.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold);
            _labelTitle.SetBounds(8, 8, 616, 24);
            _labelDescription.SetBounds(8, 34, 616, 20);
            _panelStep.SetBounds(8, 60, 616, 446);
            _buttonPrevious.SetBounds(312, 520, 100, 28);
            _buttonNext.SetBounds(418, 520, 120, 28);
            _buttonCancel.SetBounds(544, 520, 80, 28);
            _buttonPrevious.Text = "< Previous";
            _buttonCancel.Text = "Cancel";
            // Going back skips validation and OnLeave; ShowStep then calls OnEnter on the earlier
            // step.
            _buttonPrevious.Click += (s, e) =>
            {
                _logic.GotoPrevious();
                ShowStep();
            };
            _buttonNext.Click += (s, e) => Next();
            _buttonCancel.Click += (s, e) => Close();
            // Ticks only during validation, so the caption counts up, e.g. a TitleNext of "Next
            // ({0:0})" reads "Next (3)" after 3.2 seconds.
            _timer.Interval = 100;
            _timer.Tick += (s, e) => UpdateButtons();
            Controls.AddRange(new Control[] { _labelTitle, _labelDescription, _panelStep, _buttonPrevious, _buttonNext, _buttonCancel });

            // Shows the first step and sets the buttons before the window opens.
            ShowStep();
        }

        private void ShowStep()
        {
            // Null only on the first call, from the constructor.
            if (_step != null)
            {
                _step.TitleNextChanged -= Step_Changed;
                _step.AllowNextChanged -= Step_Changed;
                _step.AllowPreviousChanged -= Step_Changed;
                _step.AllowCancelChanged -= Step_Changed;
            }

            _step = _logic.CurrentStep;
            _step.TitleNextChanged += Step_Changed;
            _step.AllowNextChanged += Step_Changed;
            _step.AllowPreviousChanged += Step_Changed;
            _step.AllowCancelChanged += Step_Changed;

            _panelStep.Controls.Clear();
            if (_step.Panel != null)
                _panelStep.Controls.Add(_step.Panel);
            _labelTitle.Text = _step.Title;
            _labelDescription.Text = _step.Description;
            // OnEnter runs before UpdateButtons so that a caption set in OnEnter, such as
            // InfoStep's TitleNext, shows at once.
            _step.OnEnter();
            UpdateButtons();
        }

        /// <summary>
        /// Validates the step on its own thread; only a true result moves on.
        /// </summary>
        private void Next()
        {
            // The callback works on this captured step, not on whatever _step holds when it runs.
            var step = _step;
            // Restart before UpdateButtons, so IsRunning is already true and every button turns
            // off.
            _validation.Restart();
            _timer.Start();
            UpdateButtons();
            // The result may arrive on another thread; BeginInvoke moves the handling onto the
            // form's thread.
            step.ValidateAsync(valid => BeginInvoke(new Action(() =>
            {
                _timer.Stop();
                // Reset stops and zeroes the stopwatch, so UpdateButtons sees the form as idle
                // again.
                _validation.Reset();
                if (valid)
                {
                    // On false the step stays and only the buttons come back.
                    step.OnLeave();
                    _logic.GotoNext();
                    ShowStep();
                }
                else
                    UpdateButtons();
            })));
        }

        private void Step_Changed(object sender, EventArgs e)
        {
            // Steps may raise these events from the validation thread.
            if (InvokeRequired)
                BeginInvoke(new Action(UpdateButtons));
            else
                UpdateButtons();
        }

        private void UpdateButtons()
        {
            var idle = !_validation.IsRunning;
            _buttonPrevious.Enabled = idle && _step.AllowPrevious;
            _buttonNext.Enabled = idle && _step.AllowNext;
            _buttonCancel.Enabled = idle && _step.AllowCancel;
            // With the stopwatch reset the {0} gets 0.
            _buttonNext.Text = string.Format(_step.TitleNext, _validation.Elapsed.TotalSeconds);
        }
    }
}
