/*
 * Fills an embedded 1099-B template with record field data, then returns a PDF stream or prints
 * the saved pages. Both public methods filter the input down to I_1099_B objects and turn each
 * into field data. FillFormsData then groups that data into page lists, and a Generate instance
 * built from the embedded resource gets one ApplyDataToPage call per list. The slot count here is
 * 0. On the IRS online path this yields an empty list for each record, while on the other path
 * each record gets its own page. Nothing is kept between calls.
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
    /// Printer for 1099-B records with a forms-per-page value of zero.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2023)]
    [Print("5155_LBC-1099B-2023-Backer.pdf")]
    public class Print_5155_LBC_1099B_2023_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name of the PDF template inside the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "2e6beb98-503f-45af-a8b6-b193e664397b";
        /// <summary>
        /// With 0, the copy loop in the same-recipient branch never runs, and in the other branch
        /// the page-full test passes for every record.
        /// </summary>
        public const int    FORMS_PER_PAGE = 0;

        /// <summary>
        /// Returns, in order, the objects whose runtime type implements I_1099_B, dropping all
        /// others without an error.
        /// </summary>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(I_1099_B);
            List<I_1099_B> items = objects.Where(q => t.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q).ToList();
            return items;
        }

        /// <summary>
        /// Returns the generated PDF in a MemoryStream positioned at 0.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> items = ExtractOperableItems(forms);
            // Throws before the template is read if there is no 1099-B among the inputs.
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> entries = new List<List<FieldData>>();
            foreach (I_1099_B i1099 in items)
            {
                // Each record is cast to _1099_B to get its field list, which is kept in input
                // order.
                var record = i1099 as _1099_B;
                var recordData = record.ToFieldData();
                entries.Add(recordData);
            }

            // The IRS online form kind picks the same-recipient branch of FillFormsData.
            var fillData = FillFormsData(entries, FORMS_PER_PAGE,
                                         parameters.FormKind == PrintParameters.FormKindEnum.IRSOnlineForm, parameters.DefaultData);

            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The template stream, the draft flag and the Copy print type configure the generator.
            var pdfGenerator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
            // One ApplyDataToPage call is made per list, including an empty list.
            foreach (var formFields in fillData)
            {
                pdfGenerator.ApplyDataToPage(formFields);
            }

            // Output goes through a temporary file because Save takes a path.
            string tempFile = Path.GetTempFileName();
            pdfGenerator.Save(tempFile);
            MemoryStream stream = new MemoryStream(File.ReadAllBytes(tempFile));
            stream.Position = 0;

            // Removed once its contents are copied into memory.
            File.Delete(tempFile);

            return stream;
        }

        /// <summary>
        /// Builds pages the same way as PrintToPDF, then prints the generator's saved files through
        /// Render with the pre-printed offsets.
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
        /// Turns the per-record field lists into per-page lists, appending the slot number to field
        /// names that contain "#".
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
                    // With numberOfFormsPerPage at 0 the loop body is skipped, so each record adds
                    // an empty list and no default data.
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
                            // When copies are made, the full default list is added after each one.
                            newEntry.AddRange(defaultData);
                        }

                    }
                    retList.Add(newEntry);
                }
            }
            else
            {
                // Different-recipient packing: the first record sits in slot 1, so fields named
                // with "#" get suffix 1.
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
                        // Only the default fields whose names end in the current slot number, "1"
                        // here, are added.
                        List<FieldData> fieldsData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newEntry.AddRange(fieldsData);
                    }

                    // With a limit of 0, 1 >= 0 holds for every record, so each record is stored
                    // as its own page and formNo cycles back to 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        retList.Add(newEntry);
                        formNo = 0;
                        newEntry = new List<FieldData>();
                    }

                    formNo++;
                }
                // Stores any leftover fields, which never remain when every record has already
                // been flushed.
                if (newEntry.Count > 0)
                {
                    retList.Add(newEntry);
                }
            }

            return retList;
        }
    }
}
