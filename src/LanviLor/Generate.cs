using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LanviLor
{
    /// <summary>
    /// Fills a PDF template's AcroForm fields, one page at a time, and writes the pages out.
    /// </summary>
    public class Generate
    {
        private readonly byte[] _template;
        private readonly bool _isDraft;
        private readonly bool _isCopy;
        private readonly List<byte[]> _pages = new List<byte[]>();

        public Generate(Stream template, bool isDraft, bool isCopy)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                template.CopyTo(ms);
                _template = ms.ToArray();
            }
            _isDraft = isDraft;
            _isCopy = isCopy;
        }

        /// <summary>
        /// Adds the template's page with every field named in fields filled, then flattened, so
        /// that pages sharing field names do not collide. Names the template lacks are skipped.
        /// </summary>
        public void ApplyDataToPage(List<FieldData> fields)
        {
            PdfReader reader = new PdfReader(_template);
            reader.SelectPages("1");
            using (MemoryStream output = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                AcroFields form = stamper.AcroFields;
                foreach (FieldData field in fields)
                {
                    if (!form.Fields.ContainsKey(field.Name))
                    {
                        continue;
                    }
                    string value = FormatValue(form, field);
                    if (value != null)
                    {
                        form.SetField(field.Name, value);
                    }
                }
                stamper.FormFlattening = true;
                if (_isDraft)
                {
                    StampWord(stamper, "DRAFT");
                }
                if (_isCopy)
                {
                    StampWord(stamper, "COPY");
                }
                stamper.Close();
                _pages.Add(output.ToArray());
            }
            reader.Close();
        }

        /// <summary>
        /// Writes all pages, in order, as one PDF.
        /// </summary>
        public void Save(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                Document document = new Document();
                PdfCopy copy = new PdfCopy(document, stream);
                document.Open();
                foreach (byte[] page in _pages)
                {
                    PdfReader reader = new PdfReader(page);
                    // The page's fields are flattened; an AcroForm left behind would make PdfCopy
                    // refer to a form it never writes.
                    reader.Catalog.Remove(PdfName.Acroform);
                    copy.AddPage(copy.GetImportedPage(reader, 1));
                    copy.FreeReader(reader);
                }
                document.Close();
            }
        }

        /// <summary>
        /// Writes each page to a temp file of its own and returns their paths in page order.
        /// </summary>
        public List<string> SaveToFiles()
        {
            List<string> paths = new List<string>();
            foreach (byte[] page in _pages)
            {
                string path = Path.GetTempFileName();
                File.WriteAllBytes(path, page);
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// Text as it is, dates MM/dd/yyyy, amounts with two decimals; a true bool gives the check
        /// box's on state. Null leaves the field blank.
        /// </summary>
        private static string FormatValue(AcroFields form, FieldData field)
        {
            switch (field)
            {
                case FieldDataString s:
                    return s.Value;
                case FieldDataDate d:
                    return d.Value?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                case FieldDataDecimal m:
                    return m.Value?.ToString("0.00", CultureInfo.InvariantCulture);
                case FieldDataBool b when b.Value == true:
                    return form.GetAppearanceStates(field.Name).FirstOrDefault(q => q != "Off");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes word in large grey letters diagonally across every page.
        /// </summary>
        private static void StampWord(PdfStamper stamper, string word)
        {
            BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, BaseFont.NOT_EMBEDDED);
            for (int i = 1; i <= stamper.Reader.NumberOfPages; i++)
            {
                Rectangle size = stamper.Reader.GetPageSize(i);
                PdfContentByte over = stamper.GetOverContent(i);
                over.SaveState();
                over.SetGState(new PdfGState { FillOpacity = 0.3f });
                over.BeginText();
                over.SetFontAndSize(font, 96);
                over.SetGrayFill(0.5f);
                over.ShowTextAligned(Element.ALIGN_CENTER, word, size.Width / 2, size.Height / 2, 45);
                over.EndText();
                over.RestoreState();
            }
        }
    }
}
