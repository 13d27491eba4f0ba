/*
 * Fills an embedded 1099-B PDF template with records placed two slots to a page, then returns it
 * as a PDF stream or prints the saved pages. PrintToPDF and Print share the same opening steps.
 * The I_1099_B objects are filtered out and turned into field data, and FillFormsData groups and
 * renames the fields per page. A Generate instance built from the embedded resource then gets one
 * ApplyDataToPage call for each page list. PrintToPDF goes through a temporary file into memory,
 * while Print hands the saved files to Render. Nothing is kept between calls.
 */
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2023
{
    /// <summary>
    /// Printer for 1099-B records on a template with two form slots per page, whose "#" fields are
    /// numbered 1 and 2.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2023)]
    [Print("5154_LBB-1099B-2023-OUTPUT.pdf")]
    public class Print_5154_LBB_1099B_2023_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name used to load the PDF template from the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "74a1ad09-e16a-4d28-9fc1-7bfe399a5c42";
        /// <summary>
        /// With 2, FillFormsData either prints two copies of one record per page or puts two
        /// different records on a page.
        /// </summary>
        public const int    FORMS_PER_PAGE = 2;

        /// <summary>
        /// Filters by runtime type, keeping input order; objects that do not implement I_1099_B are
        /// skipped without an error.
        /// </summary>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(I_1099_B);
            List<I_1099_B> items = objects.Where(q => t.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q).ToList();
            return items;
        }

        /// <summary>
        /// Returns the filled PDF as an in-memory stream starting at position 0.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> items = ExtractOperableItems(forms);
            // Rejects input with no 1099-B objects before any template work starts.
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> entries = new List<List<FieldData>>();
            foreach (I_1099_B i1099 in items)
            {
                // The cast to _1099_B provides ToFieldData; the list order follows the input
                // order.
                var record = i1099 as _1099_B;
                var recordData = record.ToFieldData();
                entries.Add(recordData);
            }

            // The IRS online form kind turns on the same-recipient layout, where one record fills
            // both slots.
            var fillData = FillFormsData(entries, FORMS_PER_PAGE,
                                         parameters.FormKind == PrintParameters.FormKindEnum.IRSOnlineForm, parameters.DefaultData);

            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The generator gets the template, the draft flag, and whether the print type is Copy.
            var pdfGenerator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
            foreach (var formFields in fillData)
            {
                pdfGenerator.ApplyDataToPage(formFields);
            }

            // The generator writes only to a path, so the PDF is read back from a temporary file.
            string tempFile = Path.GetTempFileName();
            pdfGenerator.Save(tempFile);
            MemoryStream stream = new MemoryStream(File.ReadAllBytes(tempFile));
            stream.Position = 0;

            // The file is deleted once its bytes are held in the MemoryStream.
            File.Delete(tempFile);

            return stream;
        }

        /// <summary>
        /// Same page building as PrintToPDF, ending with the files saved by the generator being
        /// printed by Render using the pre-printed offsets.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> items = ExtractOperableItems(forms);
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> entries = new List<List<FieldData>>();
            foreach (I_1099_B i1099 in items)
            {
                var record = i1099 as _1099_B;
                var recordData = record.ToFieldData();
                entries.Add(recordData);
            }

            var fillData = FillFormsData(entries, FORMS_PER_PAGE,
                                         parameters.FormKind == PrintParameters.FormKindEnum.IRSOnlineForm, parameters.DefaultData);

            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
            foreach (var formFields in fillData)
            {
                pdfGenerator.ApplyDataToPage(formFields);
            }

            List<string> files = pdfGenerator.SaveToFiles();
            Render render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Produces one field list per page, appending the slot number to each field name that
        /// contains "#".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();
            // For each form in the set, create the same number of copies required per page
            // eg: for a form with two copies, it will mean 2 forms of data.
            if (sameRecipientPerPage)
            {
                // Same recipient: each record yields one page holding two copies, so "Amt#"
                // appears as "Amt#1" and "Amt#2".
                foreach (List<FieldData> entry in data)
                {
                    List<FieldData> newEntry = new List<FieldData>();
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (FieldData fieldData in entry)
                        {
                            FieldData newFd = fieldData.Clone();
                            if (newFd.Name.Contains("#"))
                            {
                                newFd.Name += formNo;
                            }
                            newEntry.Add(newFd);
                        }  // endof: foreach (FieldData fieldData in entry)

                        // The entire default list is added after each copy, so it appears twice on
                        // a page.
                        if (defaultData.Count > 0)
                        {
                            newEntry.AddRange(defaultData);
                        }

                    }
                    retList.Add(newEntry);
                }
            }
            else
            {
                // Different recipients: with records A, B and C, page 1 holds A in slot 1 and B in
                // slot 2, and page 2 holds C in slot 1.
                int formNo = 1;
                List<FieldData> newEntry = new List<FieldData>();
                foreach (List<FieldData> entry in data)
                {
                    foreach (FieldData fieldData in entry)
                    {
                        FieldData newFd = fieldData.Clone();
                        if (newFd.Name.Contains("#"))
                        {
                            newFd.Name += formNo;
                        }
                        newEntry.Add(newFd);
                    }

                    if (defaultData.Count > 0)
                    {
                        // For A this keeps the defaults ending in "1", and for B those ending in
                        // "2".
                        List<FieldData> fieldsData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newEntry.AddRange(fieldsData);
                    }

                    // After slot 2 the page is stored, and formNo goes to 0 so the increment
                    // restarts it at 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        retList.Add(newEntry);
                        formNo = 0;
                        newEntry = new List<FieldData>();
                    }

                    formNo++;
                }
                // Stores a page with an empty second slot when the record count is odd, such as
                // record C above.
                if (newEntry.Count > 0)
                {
                    retList.Add(newEntry);
                }
            }

            return retList;
        }
    }
}
