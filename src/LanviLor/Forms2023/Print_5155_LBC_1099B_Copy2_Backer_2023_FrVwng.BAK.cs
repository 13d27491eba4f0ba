/*
 * Fills an embedded 1099-B template with one record per page and either returns a PDF stream or
 * prints the saved pages. Both public methods start the same way. They keep only the I_1099_B
 * objects, call ToFieldData on each, and let FillFormsData number the "#" fields and add default
 * data per page. A Generate instance created from the embedded resource then receives one
 * ApplyDataToPage call per page list. PrintToPDF copies the result into memory through a temporary
 * file, whereas Print passes the saved files to Render. Each call loads the template again and
 * shares no state.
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
    /// Printer for 1099-B records on a single-slot template, so every "#" field gets suffix 1.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2023)]
    [Print("5155_LBC-1099B-Copy2-Backer-2023-FrVwng.pdf")]
    public class Print_5155_LBC_1099B_Copy2_Backer_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Name of the manifest resource that holds the PDF template in the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "6feaf3b3-ed49-4107-8bcd-37e83d2bce29";
        /// <summary>
        /// One slot per page, so each record gets one page in either branch of FillFormsData.
        /// </summary>
        public const int    FORMS_PER_PAGE = 1;

        /// <summary>
        /// Type filter that keeps I_1099_B implementers in their input order and drops everything
        /// else without an error.
        /// </summary>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(I_1099_B);
            List<I_1099_B> items = objects.Where(q => t.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q).ToList();
            return items;
        }

        /// <summary>
        /// Produces the filled PDF in memory, with the stream rewound so reading starts at the
        /// first byte.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> items = ExtractOperableItems(forms);
            // No 1099-B objects in the input means nothing to print, so this fails before the
            // template is touched.
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> entries = new List<List<FieldData>>();
            foreach (I_1099_B i1099 in items)
            {
                // The cast to _1099_B gives access to ToFieldData; the lists stay in input order.
                var record = i1099 as _1099_B;
                var recordData = record.ToFieldData();
                entries.Add(recordData);
            }

            // The IRS online form kind chooses the same-recipient layout; the default data goes
            // into every page.
            var fillData = FillFormsData(entries, FORMS_PER_PAGE,
                                         parameters.FormKind == PrintParameters.FormKindEnum.IRSOnlineForm, parameters.DefaultData);

            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The draft flag and whether the print type is Copy are passed on with the template
            // stream.
            var pdfGenerator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
            // Pages are filled one by one, in the order of the grouped lists.
            foreach (var formFields in fillData)
            {
                pdfGenerator.ApplyDataToPage(formFields);
            }

            // Save writes to a path, so the bytes are taken back from a temporary file.
            string tempFile = Path.GetTempFileName();
            pdfGenerator.Save(tempFile);
            MemoryStream stream = new MemoryStream(File.ReadAllBytes(tempFile));
            stream.Position = 0;

            // Deleted after its bytes are loaded, so the temporary copy does not stay on disk.
            File.Delete(tempFile);

            return stream;
        }

        /// <summary>
        /// Runs the same filling steps as PrintToPDF, then prints the generator's saved files
        /// through Render with the pre-printed offsets.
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
        /// Returns a field list per page in which each field name containing "#" carries its slot
        /// number.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();
            // For each form in the set, create the same number of copies required per page
            // eg: for a form with two copies, it will mean 2 forms of data.
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> entry in data)
                {
                    List<FieldData> newEntry = new List<FieldData>();
                    // A single iteration here, so "Amt#" becomes "Amt#1" and the record fills one
                    // page.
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

                        if (defaultData.Count > 0)
                        {
                            // The defaults are added unfiltered after the copy.
                            newEntry.AddRange(defaultData);
                        }

                    }
                    retList.Add(newEntry);
                }
            }
            else
            {
                // Packed layout: with one slot, each record is numbered 1 and closes its page at
                // once.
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
                        // Only the defaults whose names end in "1", the current slot, are added.
                        List<FieldData> fieldsData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newEntry.AddRange(fieldsData);
                    }

                    // With a limit of 1 every record triggers this, and the reset to 0 followed by
                    // the increment keeps formNo at 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        retList.Add(newEntry);
                        formNo = 0;
                        newEntry = new List<FieldData>();
                    }

                    formNo++;
                }
                // Catches a partly filled last page; with one slot per page the list is always
                // empty by this point.
                if (newEntry.Count > 0)
                {
                    retList.Add(newEntry);
                }
            }

            return retList;
        }
    }
}
