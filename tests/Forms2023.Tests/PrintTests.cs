/*
 * Renders 1099-B records through the 2023 print layouts and reads the resulting PDFs back with
 * PdfPig to check page counts, text and word positions. TwoRecords supplies the shared input,
 * Pages turns a PDF stream into a page list, and WordY gives a word's vertical position so slot
 * placement can be compared against the y = 396 line the tests use. Printing to a spool directory
 * is checked last, with an offset applied to every page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData.Forms2023;
using FireFormInterfaces;
using LanviLor.Forms2023;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace Forms2023.Tests
{
    public class PrintTests
    {
        /// <summary>
        /// Builds a fresh pair on each call: the first record is the stock valid one, and the
        /// second differs in recipient name and proceeds so a test can tell which slot or page each
        /// one landed on.
        /// </summary>
        private static List<object> TwoRecords()
        {
            _1099_B second = Records.Valid(2);
            second.RECIPIENTS_name1_ = "John";
            second.RECIPIENTS_name2_ = "Roe";
            second.Proceeds_ = 80.5m;
            return new List<object> { Records.Valid(1), second };
        }

        /// <summary>
        /// ToList reads every page while the document is still open, before the using block
        /// disposes it.
        /// </summary>
        private static List<Page> Pages(Stream pdf)
        {
            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                return document.GetPages().ToList();
            }
        }

        /// <summary>
        /// Height of the named word on the page, or NaN when the page lacks it.
        /// </summary>
        private static double WordY(Page page, string text)
        {
            // PdfPig measures BoundingBox.Bottom upward from the page foot, so a larger value
            // means higher on the page; any comparison with NaN is false, so a missing word fails
            // the callers' > and < asserts.
            Word word = page.GetWords().FirstOrDefault(w => w.Text == text);
            return word == null ? double.NaN : word.BoundingBox.Bottom;
        }

        [Fact]
        public void EveryLayoutExportsItsRecords()
        {
            // A type qualifies only when it carries PrintAttribute and its form type and year
            // attributes read 1099-B and 2023; a missing attribute yields null through ?. and so
            // excludes the type.
            List<Type> layouts = typeof(_1099_B).Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<PrintAttribute>() != null
                    && t.GetCustomAttribute<FormTypeAttribute>()?.FormType == "1099-B"
                    && t.GetCustomAttribute<FormYearAttribute>()?.Year == 2023)
                .ToList();
            Assert.Equal(12, layouts.Count);

            foreach (Type layout in layouts)
            {
                IPrint print = (IPrint)Activator.CreateInstance(layout);
                List<Page> pages = Pages(print.PrintToPDF(TwoRecords(), new PrintParameters { FormKind = PrintParameters.FormKindEnum.Printable }));
                Assert.NotEmpty(pages);
                string text = string.Join(" ", pages.Select(p => p.Text));
                // Layouts whose static FORMS_PER_PAGE is zero or less skip the content checks and
                // only need to produce at least one page.
                if ((int)layout.GetField("FORMS_PER_PAGE").GetValue(null) > 0)
                {
                    Assert.Contains("Roe", text);
                    // 80.50 is the second record's 80.5m proceeds shown with two decimals, and
                    // 06/15/2023 is the stock sale date in month/day/year form.
                    Assert.Contains("80.50", text);
                    Assert.Contains("06/15/2023", text);
                }
            }
        }

        [Fact]
        public void TwoSlotLayoutPacksRecordsOrRepeatsOneForOriginals()
        {
            Print_5153_LBA_1099B_2023_OUTPUT layout = new Print_5153_LBA_1099B_2023_OUTPUT();
            List<object> records = TwoRecords();
            // A third record makes the packed run spill over, so records one and two share page
            // one and record three sits alone in the upper slot of page two.
            records.Add(Records.Valid(3));

            List<Page> packed = Pages(layout.PrintToPDF(records, new PrintParameters { FormKind = PrintParameters.FormKindEnum.Printable }));
            Assert.Equal(2, packed.Count);
            // Above 396 counts as the first slot and below as the second; the third record has the
            // same first name as the first, hence the upper-slot hit on page two.
            Assert.True(WordY(packed[0], "Jane") > 396);
            Assert.True(WordY(packed[0], "John") < 396);
            Assert.True(WordY(packed[1], "Jane") > 396);
            Assert.DoesNotContain("John", packed[1].Text);

            // Original output gives each record its own page and fills both slots with it, so each
            // page holds its record's name twice.
            List<Page> originals = Pages(layout.PrintToPDF(TwoRecords(), new PrintParameters { FormKind = PrintParameters.FormKindEnum.Original }));
            Assert.Equal(2, originals.Count);
            Assert.Equal(2, originals[0].GetWords().Count(w => w.Text == "Jane"));
            Assert.Equal(2, originals[1].GetWords().Count(w => w.Text == "John"));
            Assert.DoesNotContain("Jane", originals[1].Text);
        }

        [Fact]
        public void BackerGivesOneBlankPagePerRecord()
        {
            List<Page> pages = Pages(new Print_5154_LBB_1099B_2023_Backer().PrintToPDF(TwoRecords(), new PrintParameters()));
            Assert.Equal(2, pages.Count);
            Assert.All(pages, p => Assert.Empty(p.GetWords()));
        }

        [Fact]
        public void DefaultDataLandsOnItsSlot()
        {
            PrintParameters parameters = new PrintParameters { FormKind = PrintParameters.FormKindEnum.Printable };
            // The #1 and #2 suffixes address the first and second slot, so each value should
            // appear beside one record only.
            parameters.DefaultData.Add(new FieldDataString { Name = "CUSIP_number_#1", Value = "CUSIPONE" });
            parameters.DefaultData.Add(new FieldDataString { Name = "CUSIP_number_#2", Value = "CUSIPTWO" });

            Page page = Pages(new Print_5153_LBA_1099B_2023_OUTPUT().PrintToPDF(TwoRecords(), parameters)).Single();
            Assert.True(WordY(page, "CUSIPONE") > 396);
            Assert.True(WordY(page, "CUSIPTWO") < 396);
        }

        [Fact]
        public void DraftAndCopyStampTheirWord()
        {
            // A Copy print type alone adds no DRAFT word, while IsDraft with the SSA_2881 type
            // stamps both DRAFT and COPY.
            PrintParameters plain = new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.Copy };
            Assert.DoesNotContain("DRAFT", Pages(new Print_5153_LBA_1099B_2023_OUTPUT().PrintToPDF(TwoRecords(), plain))[0].Text);

            PrintParameters draftCopy = new PrintParameters { IsDraft = true, PrintType = PrintParameters.PrintTypeEnum.SSA_2881 };
            string text = Pages(new Print_5153_LBA_1099B_2023_OUTPUT().PrintToPDF(TwoRecords(), draftCopy))[0].Text;
            Assert.Contains("DRAFT", text);
            Assert.Contains("COPY", text);

            PrintParameters copy = new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.Copy };
            Assert.Contains("COPY", Pages(new Print_5155_LBC_1099B_Copy1_2023_FrVwng().PrintToPDF(TwoRecords(), copy))[0].Text);
        }

        [Fact]
        public void NoPrintableFormThrows()
        {
            // Assert.Throws matches the exact Exception type, not a subclass, when no list item is
            // a printable form.
            Exception e = Assert.Throws<Exception>(() =>
                new Print_5153_LBA_1099B_2023_OUTPUT().PrintToPDF(new List<object> { "not a form" }, new PrintParameters()));
            Assert.Equal("No printable forms found", e.Message);
        }

        [Fact]
        public void PrintFilesEachPageMovedByTheOffset()
        {
            // Five parent steps from the test output folder reach the repository root; its stubs
            // directory goes first on the colon-separated PATH so commands there are found before
            // others, and PRINTER_SPOOL names a fresh directory for this run.
            string repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            string spool = Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("PRINTER_SPOOL", spool);

            Print_5155_LBC_1099B_Copy1_2023_FrVwng layout = new Print_5155_LBC_1099B_Copy1_2023_FrVwng();
            Page original = Pages(layout.PrintToPDF(TwoRecords(), new PrintParameters()))[0];
            double unmoved = WordY(original, "Jane");
            double unmovedLeft = original.GetWords().First(w => w.Text == "Jane").BoundingBox.Left;
            // Positive Y is expected to move the content down, so Bottom should drop by 30 while
            // Left grows by 20.
            layout.Print(TwoRecords(), new PrintParameters { PrePrintedOffset = new PointF(20, 30) });

            List<string> printed = Directory.GetFiles(spool).OrderBy(f => f).ToList();
            Assert.Equal(2, printed.Count);
            using (Stream first = File.OpenRead(printed[0]))
            {
                Page page = Pages(first)[0];
                // The last argument compares to one decimal place, e.g. an unmoved Bottom of 500.0
                // must read 470.0.
                Assert.Equal(unmoved - 30, WordY(page, "Jane"), 1);
                Assert.Equal(unmovedLeft + 20, page.GetWords().First(w => w.Text == "Jane").BoundingBox.Left, 1);
            }
            Directory.Delete(spool, true);
        }
    }
}
