using System;
using System.Globalization;
using System.IO;

namespace WelleFen
{
    /// <summary>
    /// The command line: the update file and the hex versions of the parts it holds.
    /// </summary>
    class Options
    {
        public const string Usage = "Usage: WelleFen.exe FILE [ui=XXXX] [fw=XXXX] [pssb=XXXX]";

        private ushort? _uiVersion;
        private ushort? _fwVersion;
        private ushort? _pssbVersion;

        public string File { get; private set; }

        public ushort? GetUiVersion()
        {
            return _uiVersion;
        }

        public ushort? GetFwVersion()
        {
            return _fwVersion;
        }

        public ushort? GetPssbVersion()
        {
            return _pssbVersion;
        }

        /// <summary>
        /// Throws ArgumentException with the usage line when no file is given or it does not exist.
        /// </summary>
        public static Options Parse(string[] args)
        {
            var options = new Options();
            foreach (var arg in args)
            {
                if (arg.StartsWith("ui=", StringComparison.OrdinalIgnoreCase))
                    options._uiVersion = ParseVersion(arg);
                else if (arg.StartsWith("fw=", StringComparison.OrdinalIgnoreCase))
                    options._fwVersion = ParseVersion(arg);
                else if (arg.StartsWith("pssb=", StringComparison.OrdinalIgnoreCase))
                    options._pssbVersion = ParseVersion(arg);
                else
                    options.File = arg;
            }

            if (options.File == null || !System.IO.File.Exists(options.File))
                throw new ArgumentException(Usage);
            options.File = Path.GetFullPath(options.File);
            return options;
        }

        /// <summary>
        /// The hex digits after the '=', e.g. "ui=0541" gives 0x0541.
        /// </summary>
        private static ushort ParseVersion(string arg)
        {
            return ushort.Parse(arg.Substring(arg.IndexOf('=') + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
