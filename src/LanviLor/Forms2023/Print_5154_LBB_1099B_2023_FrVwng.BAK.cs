/*
 * Fills an embedded 1099-B PDF template with one record per page, then either returns the result
 * as a PDF stream or sends the saved pages to a printer. Both public methods run the same steps.
 * ExtractOperableItems keeps the I_1099_B objects, and each one is turned into field data.
 * FillFormsData then groups and renames those fields into one list per page. A Generate instance
 * built from the embedded resource receives one ApplyDataToPage call per list. PrintToPDF passes
 * the output through a temporary file into memory, while Print passes the saved files to Render.
 * No state is kept between calls, and each call loads the template again.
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
    /// Printer for 1099-B records whose field layout has a single form slot per page, so every "#"
    /// field is numbered 1.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2023)]
    [Print("5154_LBB-1099B-2023-FrVwng.pdf")]
    public class Print_5154_LBB_1099B_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name used to look up the PDF template in the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "3d94b1b6-7d21-4c8d-a03a-a1ebaaad6e06";
        /// <summary>
        /// Passed to FillFormsData as the slot count; with 1, each record gets its own page list
        /// and the "#" fields get suffix 1.
        /// </summary>
        public const int    FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only the objects whose runtime type implements I_1099_B; any
        /// other object is dropped without an error.
        /// </summary>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(I_1099_B);
            List<I_1099_B> items = objects.Where(q => t.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q).ToList();
            return items;
        }

        /// <summary>
        /// Builds the filled PDF completely in memory and returns it positioned at the start, so
        /// the caller can read it at once.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> items = ExtractOperableItems(forms);
            // Stops before the template is loaded when nothing in the input is a 1099-B.
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> entries = new List<List<FieldData>>();
            foreach (I_1099_B i1099 in items)
            {
                // Each item is cast to the concrete _1099_B to reach ToFieldData, and the field
                // lists keep the input order.
                var record = i1099 as _1099_B;
                var recordData = record.ToFieldData();
                entries.Add(recordData);
            }

            // The IRS online form kind selects the same-recipient layout; either way, DefaultData
            // is merged into each page list.
            var fillData = FillFormsData(entries, FORMS_PER_PAGE,
                                         parameters.FormKind == PrintParameters.FormKindEnum.IRSOnlineForm, parameters.DefaultData);

            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The draft flag and the Copy print type are passed on to the generator along with the
            // template stream.
            var pdfGenerator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
            // Pages are filled in the order FillFormsData produced them.
            foreach (var formFields in fillData)
            {
                pdfGenerator.ApplyDataToPage(formFields);
            }

            // The generator saves to a path, so its output goes through a temporary file that is
            // read back into a MemoryStream.
            string tempFile = Path.GetTempFileName();
            pdfGenerator.Save(tempFile);
            MemoryStream stream = new MemoryStream(File.ReadAllBytes(tempFile));
            stream.Position = 0;

            // The bytes are already in memory here, so the temporary file can be removed before
            // the stream is returned.
            File.Delete(tempFile);

            return stream;
        }

        /// <summary>
        /// Same filling steps as PrintToPDF, but the output is saved to files and sent to Render
        /// with the pre-printed offsets.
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
        /// Returns one field list per page. Fields whose names contain "#" get the slot number
        /// appended, so each copy or record fills its own slot on the page.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();
            // For each form in the set, create the same number of copies required per page
            // eg: for a form with two copies, it will mean 2 forms of data.
            if (sameRecipientPerPage)
            {
                // Each record gets its own page with numberOfFormsPerPage copies. With 1, a field
                // "Amt#" becomes "Amt#1" once.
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

                        // Here the whole default list is appended after each copy, without any
                        // filtering by slot.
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
                // Records are packed into slots 1..numberOfFormsPerPage. With 1 slot, every record
                // fills slot 1 and is flushed to a page right away.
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
                        // Only the defaults whose names end in the current slot number are added,
                        // for example "X1" for slot 1.
                        List<FieldData> fieldsData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newEntry.AddRange(fieldsData);
                    }

                    // When the page is full it is stored, and formNo is set to 0 so the increment
                    // below restarts it at 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        retList.Add(newEntry);
                        formNo = 0;
                        newEntry = new List<FieldData>();
                    }

                    formNo++;
                }
                // Stores a last page that is only partly filled, which can only happen when there
                // is more than one slot per page.
                if (newEntry.Count > 0)
                {
                    retList.Add(newEntry);
                }
            }

            return retList;
        }
    }
}
