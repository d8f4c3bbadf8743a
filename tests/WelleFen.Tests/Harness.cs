using System;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Evravan.Industrie.LightCore;
using JalleRel.IO.Spf;
using LightCore;
using Xunit;

// The stand-in inverter and ContainerProvider are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelleFen.Tests
{
    /// <summary>
    /// The program's container on an update file, as Program builds it.
    /// </summary>
    static class Harness
    {
        public static string UpdateFile(bool valid = true, int size = 1000)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            var image = new byte[size + 4];
            data.CopyTo(image, 0);
            Crc32.Hash(data).CopyTo(image, size);
            if (!valid)
                image[10] ^= 0xFF;
            var file = Path.Combine(Path.GetTempPath(), "welle-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(file, image);
            return file;
        }

        public static IContainer Container(params string[] versions)
        {
            var args = new string[versions.Length + 1];
            args[0] = UpdateFile();
            versions.CopyTo(args, 1);
            var container = Program.CreateContainer(Options.Parse(args));
            ContainerProvider.Set(container);
            return container;
        }

        /// <summary>
        /// The port and bus address the connection page sets, on controller Kb.
        /// </summary>
        public static Spf Connect(Spf spf, byte controller = 0)
        {
            spf.SetTcpIp("localhost", 81, 1000);
            spf.AutoOnline(true);
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, controller });
            return spf;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; !condition(); i++)
            {
                Assert.True(i < 300, "still waiting after 30 s");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// MainForm running its message loop on a thread of its own, as Application.Run does in Main.
    /// </summary>
    sealed class UiThread : IDisposable
    {
        private readonly Thread _thread;

        public UiThread(IContainer container)
        {
            var shown = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                Form = container.Resolve<MainForm>();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)));
        }

        public MainForm Form { get; private set; }

        /// <summary>
        /// Closes the message box that the running validation shows, if it is open yet.
        /// </summary>
        public bool CloseBox(string caption)
        {
            return (bool)Form.Invoke(new Func<bool>(() =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Text == caption);
                if (box != null)
                    box.Close();
                return box != null;
            }));
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
            _thread.Join();
        }
    }
}
