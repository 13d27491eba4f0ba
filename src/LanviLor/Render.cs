/*
 * Prints each PDF file in turn: WriteMoved copies it to a temporary file with every page shifted
 * and scaled for pre-printed stock, SendToPrinter passes that copy to lp, and the copy is then
 * deleted. The source files are only read. A non-zero lp exit throws with lp's error text, which
 * stops the files still to come.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LanviLor
{
    /// <summary>
    /// Hands PDF files to the printer through the system's lp command, each page moved and
    /// scaled to meet pre-printed stock.
    /// </summary>
    public class Render
    {
        private readonly List<string> _files;
        private readonly PointF _offset;
        private readonly SizeF _sizeOffset;

        public Render(List<string> files, PointF offset, SizeF sizeOffset)
        {
            _files = files;
            _offset = offset;
            _sizeOffset = sizeOffset;
        }

        public void PrintPdf()
        {
            foreach (string file in _files)
            {
                string moved = Path.GetTempFileName();
                WriteMoved(file, moved);
                SendToPrinter(moved);
                File.Delete(moved);
            }
        }

        /// <summary>
        /// Copies every page of source, its content moved right and down by the offset and
        /// scaled so that its width and height grow by the size offset, the top edge kept.
        /// </summary>
        private void WriteMoved(string source, string target)
        {
            PdfReader reader = new PdfReader(source);
            using (FileStream stream = new FileStream(target, FileMode.Create))
            {
                // The document starts at the first page's size, and each page resets it before
                // NewPage, so every page keeps its own size.
                Document document = new Document(reader.GetPageSize(1));
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    iTextSharp.text.Rectangle size = reader.GetPageSize(i);
                    document.SetPageSize(size);
                    document.NewPage();
                    float scaleX = (size.Width + _sizeOffset.Width) / size.Width;
                    float scaleY = (size.Height + _sizeOffset.Height) / size.Height;
                    PdfImportedPage page = writer.GetImportedPage(reader, i);
                    // PDF space has its origin at the bottom left, so keeping the top edge means
                    // lowering the page by its growth in height, and a positive Y offset then
                    // moves it further down. For a 792-point page with scaleY 1.01 and offset Y
                    // 10, the translation is 792 − 799.92 − 10 = −17.92.
                    writer.DirectContent.AddTemplate(page, scaleX, 0, 0, scaleY,
                        _offset.X, size.Height - scaleY * size.Height - _offset.Y);
                }
                document.Close();
            }
            reader.Close();
        }

        private static void SendToPrinter(string file)
        {
            // Redirection needs UseShellExecute false, and ArgumentList passes the path as one
            // argument, so spaces in it need no quoting.
            ProcessStartInfo start = new ProcessStartInfo("lp")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(file);
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("lp failed: " + error.Trim());
                }
            }
        }
    }
}
