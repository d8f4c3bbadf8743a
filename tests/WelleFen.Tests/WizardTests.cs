using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalleRel.IO.Spf;
using LightCore;
using WelleFen.Device;
using WelleFen.Wizard;
using WelleFen.Wizard.Steps;
using Xunit;

namespace WelleFen.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// The wizard always starts on ConnectionStep. A synchronous Validate against localhost
        /// reads the inverter into logic.Data, leaving the wizard ready to move to InfoStep.
        /// </summary>
        private static WizardLogic Connected(IContainer container)
        {
            var logic = container.Resolve<WizardLogic>();
            var step = (ConnectionStep)logic.CurrentStep;
            step.TcpHostName = "localhost";
            Assert.True(step.Validate());
            return logic;
        }

        private static string TextOf(Control panel, string name)
        {
            // Searches nested controls, and Single makes the test fail unless exactly one control
            // carries the name.
            return panel.Controls.Find(name, true).Single().Text;
        }

        [Fact]
        public void ConnectionStepReadsTheInverter()
        {
            var container = Harness.Container();
            var data = Connected(container).Data;

            Assert.Equal("Inverter", data.InverterName);
            Assert.Equal(0x0530, data.UiVersion);
            Assert.Equal(0x0312, data.FwVersion);
            Assert.Equal(0x0104, data.VarDatVersion);
            Assert.Equal(0x2710u, data.PowerId);
            Assert.True(data.PssbAvailable);
            Assert.Equal((ushort?)0x0120, data.PssbVersion);
            Assert.Equal(0x0BB8u, data.PssbPowerId);
            // The power id 0x2710 and the Pssb data read here lead the container's IInverter to
            // report the second-generation string inverter.
            Assert.Equal(InverterGeneration.StringInverterSecondGeneration, container.Resolve<IInverter>().Generation);
        }

        /// <summary>
        /// An empty host cannot open a port, and bus address 2 gets no answer (see SpfTests).
        /// Either failure shows an error box on the UI thread, so a running form is needed.
        /// </summary>
        [Theory]
        [InlineData("", 1)]
        [InlineData("localhost", 2)]
        public void ConnectionErrorShowsTheBoxAndStays(string host, byte busAddress)
        {
            var container = Harness.Container();
            var step = (ConnectionStep)container.Resolve<WizardLogic>().CurrentStep;
            step.TcpHostName = host;
            step.TcpBusAddress = busAddress;
            using (var ui = new UiThread(container))
            {
                bool? valid = null;
                step.ValidateAsync(result => valid = result);
                // CloseBox keeps returning false until the box with the error caption is open,
                // then closes it. Only after that does the test wait for the callback to deliver
                // false.
                Harness.WaitFor(() => ui.CloseBox(Localization.GlobalError));
                Harness.WaitFor(() => valid == false);
            }
        }

        [Fact]
        public void MainFormMovesToTheInfoPageAfterConnecting()
        {
            var container = Harness.Container("ui=0541");
            var logic = container.Resolve<WizardLogic>();
            using (var ui = new UiThread(container))
            {
                ui.Form.Invoke(new Action(() =>
                {
                    // The Next button is found by its text prefix; before any countdown it reads
                    // "Next (0.0s)".
                    Assert.Equal("Next (0.0s)", ui.Form.Controls.OfType<Button>().Single(b => b.Text.StartsWith("Next")).Text);
                    ui.Form.Controls.Find("textBoxHostName", true).Single().Text = "localhost";
                    ui.Form.Controls.OfType<Button>().Single(b => b.Text.StartsWith("Next")).PerformClick();
                }));
                Harness.WaitFor(() => logic.CurrentStep is InfoStep);
                // The offered UI version 0x0541 is shown as "05.41", with the high byte and low
                // byte as two hex digits each.
                ui.Form.Invoke(new Action(() => Assert.Equal("05.41", TextOf(logic.CurrentStep.Panel, "textBoxUpdateVersionUi"))));
            }
        }

        [Fact]
        public void InfoPageShowsInstalledAndOfferedVersions()
        {
            var logic = Connected(Harness.Container("ui=0541", "pssb=0120"));
            logic.GotoNext();
            var step = (InfoStep)logic.CurrentStep;
            step.OnEnter();

            Assert.Equal("05.30", TextOf(step.Panel, "textBoxInverterVersionUi"));
            Assert.Equal("03.12", TextOf(step.Panel, "textBoxInverterVersionFw"));
            // No fw= option was given, so the offered firmware version shows "---".
            Assert.Equal("---", TextOf(step.Panel, "textBoxUpdateVersionFw"));
            Assert.Equal("01.20", TextOf(step.Panel, "textBoxUpdateVersionPssb"));
            // The title names the update file, whose temp name from Harness.UpdateFile begins with
            // "welle-".
            Assert.StartsWith("Write welle-", step.TitleNext);
            // The offered UI 0x0541 is above the installed 0x0530, giving Upgrade, and pssb=0120
            // equals the installed Pssb version, giving Same.
            Assert.Equal(UpdateType.Upgrade, step.UpdateType);
            Assert.Equal(UpdateType.Same, step.UpdateTypePssb);
            Assert.False(step.OnlyUiUpdate);
        }

        /// <summary>
        /// Against the installed UI version 0x0530, an offer of 0530 gives Same and 0520 gives
        /// Downgrade. With only fw given there is no UI offer, so the result is None and
        /// OnlyUiUpdate is false.
        /// </summary>
        [Theory]
        [InlineData("ui=0530", UpdateType.Same, true)]
        [InlineData("ui=0520", UpdateType.Downgrade, true)]
        [InlineData("fw=0400", UpdateType.None, false)]
        public void UpdateTypeComparesTheUiVersions(string version, UpdateType type, bool onlyUi)
        {
            var logic = Connected(Harness.Container(version));
            logic.GotoNext();
            var step = (InfoStep)logic.CurrentStep;

            Assert.Equal(type, step.UpdateType);
            Assert.Equal(UpdateType.None, step.UpdateTypePssb);
            Assert.Equal(onlyUi, step.OnlyUiUpdate);
        }

        [Fact]
        public void UpdateIsWrittenWithTheBatterySwitchedOff()
        {
            var container = Harness.Container("ui=0541");
            Connected(container);
            // The update runs while MainForm is shown on its own thread. Afterwards byte 5 of
            // table 102 on Strg is expected to read 16, where the typed read test found the
            // table's first byte as 1.
            using (new UiThread(container))
                Assert.True(container.Resolve<IDoWork>().Update(container.Resolve<Options>().File));

            var spf = Harness.Connect(container.Resolve<Spf>(), (byte)SpfController.Strg);
            Assert.Equal(16, spf.ReadTable(102)[5]);
        }

        [Fact]
        public void RestartBeginsAgainWithNewStepsAndEmptyData()
        {
            var container = Harness.Container();
            var logic = Connected(container);
            var first = logic.CurrentStep;
            // Two steps forward reach DoneStep. Validating it needs the form to be running, and
            // moving on from it wraps back to a fresh ConnectionStep with the data cleared.
            logic.GotoNext();
            logic.GotoNext();
            Assert.IsType<DoneStep>(logic.CurrentStep);

            using (new UiThread(container))
                Assert.True(logic.CurrentStep.Validate());
            logic.GotoNext();

            Assert.IsType<ConnectionStep>(logic.CurrentStep);
            Assert.NotSame(first, logic.CurrentStep);
            Assert.Null(logic.Data.InverterName);
        }

        [Fact]
        public void OptionsTakeTheFileAndHexVersions()
        {
            var file = Harness.UpdateFile();
            // Arguments may come in any order and keys are case-insensitive. Values parse as hex,
            // so "541" becomes 0x0541 and "0A05" becomes 0x0A05.
            var options = Options.Parse(new[] { "fw=0A05", file, "UI=541" });

            Assert.Equal(file, options.File);
            Assert.Equal((ushort?)0x0541, options.GetUiVersion());
            Assert.Equal((ushort?)0x0A05, options.GetFwVersion());
            Assert.Null(options.GetPssbVersion());
            // A missing file argument and a file that does not exist both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Options.Parse(new[] { "ui=0541" }));
            Assert.Throws<ArgumentException>(() => Options.Parse(new[] { file + ".missing" }));
        }

        [Fact]
        public void LanguageChoiceSetsTheCultureOfBothResourceClasses()
        {
            var thread = Thread.CurrentThread;
            var culture = thread.CurrentCulture;
            var uiCulture = thread.CurrentUICulture;
            try
            {
                using (var form = new LanguageForm())
                {
                    var combo = form.Controls.OfType<ComboBox>().Single();
                    Assert.Equal(7, combo.Items.Count);
                    // Picks the entry shown as French's native name; Single fails unless exactly
                    // one entry matches.
                    combo.SelectedIndex = Enumerable.Range(0, combo.Items.Count).Single(i => combo.Items[i].ToString() == new CultureInfo("fr").NativeName);
                    // Calls the private OK handler by reflection so that no message loop is
                    // needed.
                    typeof(LanguageForm).GetMethod("buttonOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                }

                Assert.Equal("fr-FR", Localization.Culture.Name);
                Assert.Equal("fr-FR", DoWorkLocalization.Culture.Name);
                Assert.Equal("fr-FR", thread.CurrentUICulture.Name);
            }
            finally
            {
                // Restores the thread cultures and clears both resource cultures, because the
                // tests share one process and would otherwise run in French.
                thread.CurrentCulture = culture;
                thread.CurrentUICulture = uiCulture;
                Localization.Culture = null;
                DoWorkLocalization.Culture = null;
            }
        }
    }
}
