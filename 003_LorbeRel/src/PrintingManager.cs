/*
 * Sends image files to the printer through System.Drawing.Printing, one single-page job per file.
 * PrintPhoto wraps the quantity and paths into PrintCommandData, and Print repeats the whole path
 * list that many times. SimplyPrint rotates each image and scales it to fit the page while keeping
 * its proportions. Scanning is not supported.
 */
using LorbeRel.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace LorbeRel
{
    public class PrintingManager : IPrintingManager
    {
        public void PrintPhoto(int quantity, params string[] paths)
        {
            PrintPhoto(quantity, paths.ToList());
        }

        public void PrintPhoto(int quantity, List<string> paths)
        {
            PrintCommandData data = new PrintCommandData();
            data.Quantity = quantity;
            data.Paths = paths;
            Print(data);
        }

        /// <summary>
        /// Prints the whole path list Quantity times; a failed file does not stop the remaining
        /// copies, and the first failure is thrown to the caller once they are printed.
        /// </summary>
        public void Print(PrintCommandData data)
        {
            Exception failure = null;
            // Copies go in order over the full list, so a quantity of 2 with paths a and b prints
            // a, b, a, b; a quantity of zero or less prints nothing.
            for (int i = 0; i < data.Quantity; i++)
            {
                data.Paths.ForEach(path => { try { SimplyPrint(path); } catch (Exception e) { failure = failure ?? e; } });
            }
            if (failure != null)
                throw failure;
        }

        public void SimplyPrint(string path)
        {
            // Each file gets its own document and print job, and the document is disposed once
            // Print returns.
            using (PrintDocument pd = new PrintDocument())
            {
                pd.BeginPrint += (_, e) =>
                {
                    // These settings are applied when the job starts, so every page is portrait
                    // and drawing is not shifted to the page margins.
                    pd.OriginAtMargins = false;
                    pd.DefaultPageSettings.Landscape = false;
                };

                // All insets are zero, so the whole area is used; raising one trims that side
                // before the image is fitted.
                float Left = 0;
                float Right = 0;
                float Top = 0;
                float Bottom = 0;

                pd.PrintPage += (_, e) =>
                {
                    // Adjust the printable area
                    RectangleF printableArea = e.PageSettings.PrintableArea;

                    // When the driver reports a zero-sized printable area, a fixed portrait size
                    // is used instead.
                    if (printableArea.Width == 0 || printableArea.Height == 0)
                    {
                        printableArea.Width = 413.3333f;
                        printableArea.Height = 614.6667f;
                    }

                    printableArea.X += Left;
                    printableArea.Y += Top;
                    printableArea.Width -= Left + Right;
                    printableArea.Height -= Top + Bottom;

                    float targetRatio = printableArea.Height / printableArea.Width;

                    using (Image img = Image.FromFile(path))
                    {
                        using (Bitmap bm = new Bitmap(img))
                        {
                            // Turns the image a quarter turn when its orientation differs from the
                            // area's; a square area or a square image is never turned.
                            if ((printableArea.Width > printableArea.Height && bm.Width < bm.Height) ||
                             (printableArea.Width < printableArea.Height && bm.Width > bm.Height))
                            {
                                bm.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            }

                            // Both ratios are height over width, so the larger ratio belongs to
                            // the taller shape.
                            float sourceRatio = (float)bm.Height / (float)bm.Width;

                            // keep proportion and adjust layout
                            if (sourceRatio > targetRatio)
                            {
                                // When the image is taller than the area, it keeps the full
                                // height, gets a narrower width and is centred horizontally. For
                                // example, an area of 400x600 (ratio 1.5) and an image of
                                // 1000x2000 (ratio 2) give width 300 at X 50.
                                float w = printableArea.Height / sourceRatio;

                                printableArea.X = (printableArea.Width - w) / 2;
                                printableArea.Width = w;
                            }
                            else if (sourceRatio < targetRatio)
                            {
                                // When the image is wider than the area, it keeps the full width,
                                // gets a shorter height and is centred vertically. For example, a
                                // 1000x1000 image in that same area gets height 400 at Y 100.
                                float h = printableArea.Width * sourceRatio;

                                printableArea.Y = (printableArea.Height - h) / 2;
                                printableArea.Height = h;
                            }

                            // Equal ratios skip both branches, and the image fills the area
                            // exactly.
                            e.Graphics.DrawImage(bm, printableArea);
                            e.HasMorePages = false;
                        }
                    }

                };

                pd.Print();

            }
        }

        /// <summary>
        /// There is no scanner behind the printer here: scanning is not supported.
        /// </summary>
        public void StartScanning(string ScanPath)
        {
            throw new NotSupportedException("PrintingManager: no scanner is attached, nothing can be scanned into " + ScanPath);
        }
    }
}
