using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LorbeRel;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 20: PrintingManager prints through Mono's System.Drawing.Printing, which prints through CUPS.
    // .ci/run makes Debian's cups-pdf the default printer; it writes each job as a PDF (named with its
    // job id) into the PDF folder of the printing user's home.
    public class PrintTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "mm-print-" + Guid.NewGuid().ToString("N"));

        // A kiosk not registered yet: the print command carries empty ids.
        sealed class UnregisteredDevice : IDeviceManager
        {
            public string Id => Guid.Empty.ToString();
        }

        public PrintTests()
        {
            Directory.CreateDirectory(_dir);
            new DorvaRoInterop { Device = new UnregisteredDevice() };
        }

        public void Dispose()
        {
            new DorvaRoInterop();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        string Photo(string name, int width, int height, Color color)
        {
            var path = Path.Combine(_dir, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        // cups-pdf writes into ~/PDF of the job's user as the passwd file names it (/root/PDF for root).
        static IEnumerable<string> PdfFolders()
        {
            var homes = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) };
            if (File.Exists("/etc/passwd"))
                homes.AddRange(File.ReadAllLines("/etc/passwd").Select(l => l.Split(':'))
                    .Where(f => f.Length > 5 && f[0] == Environment.UserName).Select(f => f[5]));
            return homes.Select(h => Path.Combine(h, "PDF")).Distinct();
        }

        static string[] Pdfs()
        {
            return PdfFolders().Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.pdf")).ToArray();
        }

        static bool Complete(string pdf)
        {
            try
            {
                var text = File.ReadAllText(pdf, Encoding.ASCII);
                return text.TrimEnd().EndsWith("%%EOF");
            }
            catch (IOException) { return false; }
        }

        // cups-pdf writes the jobs one after another, in the background.
        static List<string> Printed(HashSet<string> before, int count)
        {
            var clock = Stopwatch.StartNew();
            List<string> printed;
            do
            {
                Thread.Sleep(200);
                printed = Pdfs().Where(p => !before.Contains(p)).ToList();
            }
            while ((printed.Count < count || !printed.All(Complete)) && clock.Elapsed.TotalSeconds < 60);
            Assert.True(printed.Count == count, "expected a PDF per photo in " + string.Join(" or ", PdfFolders()) + " (CUPS with cups-pdf as the default printer)");
            return printed;
        }

        [Fact]
        public void EachPhotoIsPrintedOnItsOwnPage()
        {
            var before = new HashSet<string>(Pdfs());
            var photos = new[] { Photo("landscape.png", 300, 200, Color.Red), Photo("portrait.png", 200, 300, Color.Blue) };

            new PrintingManager().PrintPhoto(1, photos);

            foreach (var pdf in Printed(before, photos.Length))
            {
                var text = File.ReadAllText(pdf, Encoding.ASCII);
                Assert.Single(Regex.Matches(text, @"/Type\s*/Page\b(?!s)"));
                Assert.Matches(@"/Subtype\s*/Image", text);
                File.Delete(pdf);
            }
        }

        // A photo file that is missing does not stop the others; the caller gets its error.
        [Fact]
        public void AMissingPhotoFailsThePrintAndTheOthersArePrinted()
        {
            var before = new HashSet<string>(Pdfs());
            var photo = Photo("portrait.png", 200, 300, Color.Blue);

            Assert.Throws<FileNotFoundException>(() => new PrintingManager().PrintPhoto(1, Path.Combine(_dir, "missing.png"), photo));

            File.Delete(Printed(before, 1).Single());
        }
    }
}
