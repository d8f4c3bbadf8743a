/*
 * Parses the command line, printing the usage line and exiting with 1 on bad input, then asks for
 * the language and exits with 0 if that dialog is not confirmed. Only after that is the container
 * built, stored in ContainerProvider and the main form resolved from it and run.
 */
using System;
using System.Windows.Forms;
using Evravan.Industrie.LightCore;
using JalleRel.IO.Spf;
using LightCore;
using Microsoft.Extensions.DependencyInjection;
using WelleFen.Device;
using WelleFen.Wizard;

namespace WelleFen
{
    static class Program
    {
        /// <summary>
        /// WelleFen.exe FILE [ui=XXXX] [fw=XXXX] [pssb=XXXX]: the language first, then the wizard.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Options options;
            try
            {
                // Throws ArgumentException for a missing file, FormatException for non-hex digits,
                // and OverflowException for a value above 0xFFFF, e.g. ui=12345.
                options = Options.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(Options.Usage);
                return 1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (var languageForm = new LanguageForm())
            {
                if (languageForm.ShowDialog() != DialogResult.OK)
                    return 0;
            }

            var container = CreateContainer(options);
            // Set before Run, so code not built by the container can reach it once the form is up.
            ContainerProvider.Set(container);
            Application.Run(container.Resolve<MainForm>());
            return 0;
        }

        /// <summary>
        /// One instance of each part, but a new WorkingHelper on each Resolve.
        /// </summary>
        internal static IContainer CreateContainer(Options options)
        {
            var services = new ServiceCollection();
            services.AddSingleton(options);
            services.AddSingleton<Spf>();
            services.AddSingleton<IInverter, Inverter>();
            services.AddSingleton<IKb, Kb>();
            services.AddSingleton<IMain, Device.Main>();
            services.AddSingleton<IPssb, Pssb>();
            services.AddSingleton<IGip, Gip>();
            services.AddSingleton<IDoWork, DoWork>();
            services.AddSingleton<WizardLogic>();
            services.AddSingleton<MainForm>();
            services.AddTransient<WorkingHelper>();
            // Container also registers itself as IContainer, so MainForm, Inverter and the steps
            // can take it in their constructors.
            return new Container(services);
        }
    }
}
