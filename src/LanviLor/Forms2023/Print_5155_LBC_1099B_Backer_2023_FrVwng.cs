/*
 * Renders 1099-B data onto a PDF template embedded in the assembly, returning an in-memory PDF
 * from PrintToPDF or printing through Render from Print. The two methods share a pipeline.
 * Matching I_1099_B objects are converted to FieldData lists, and FillFormsData shapes them into
 * per-page lists. Generate applies the pages in order before the result is saved. Only how the
 * saved output is used differs.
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
    [FormType("1099-B")]
    [FormYear(2023)]
    [Print("5155_LBC-1099B-Backer-2023-FrVwng.pdf")]
    public class Print_5155_LBC_1099B_Backer_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Passed unchanged to GetManifestResourceStream, which needs the exact embedded resource
        /// name to find the template.
        /// </summary>
        public const string RESOURCE_NAME = "ceea195d-9051-45cc-ac9c-bf8b63bdac2e";
        /// <summary>
        /// Form slots per page used by FillFormsData; with 1, each form has its own page and each
        /// "#" field name ends in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Extracts operable items - items that implement I_1099_B
        /// </summary>
        /// <param name="objects">List of all forms involved in this printing operation of any types</param>
        /// <returns>List of forms that are I_1099_B type. Done with help of LINQ</returns>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(I_1099_B);
            // Checks each object's runtime type with IsAssignableFrom, keeping any I_1099_B
            // implementation in input order and dropping everything else.
            List<I_1099_B> filteredForms = objects
                .Where(q => t.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q)
                .ToList();

            return filteredForms;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> filteredForms = this.ExtractOperableItems(forms);

            // With no I_1099_B objects the method throws here, so no empty page list reaches
            // Generate.
            if (filteredForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> data = new List<List<FieldData>>();

            //Converts form data to Field Data
            foreach (var item in filteredForms)
            {
                // ToFieldData is called on the concrete _1099_B after the cast; data gets one
                // field list per form, in input order.
                _1099_B f1099_B = item as _1099_B;
                List<FieldData> items = f1099_B.ToFieldData();

                data.Add(items);
            }


            // Printable form kind repeats each form in every slot of its own page; any other kind
            // fills slots with consecutive forms.
            List<List<FieldData>> dataToPrint = this.FillFormsData(data, FORMS_PER_PAGE,
                 parameters.FormKind == PrintParameters.FormKindEnum.Printable, parameters.DefaultData);

            Stream template = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME);


            //Generates PDF based on data extracted from objects provided
            Generate generator = new Generate(template, parameters.IsDraft, parameters.PrintType ==
                PrintParameters.PrintTypeEnum.Copy);

            foreach (List<FieldData> pagedata in dataToPrint)
            {
                generator.ApplyDataToPage(pagedata);
            }

            // Output goes through a temporary file whose bytes are copied into memory before the
            // file is deleted, so the stream does not depend on the file.
            string filename = Path.GetTempFileName();

            generator.Save(filename);

            MemoryStream ms = new MemoryStream(File.ReadAllBytes(filename));

            //reset stream position
            ms.Position = 0;

            // Then delete the file.
            File.Delete(filename);

            //Return salvaged stream variable
            return ms;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_B> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> data = new List<List<FieldData>>();

            //Converts form data to Field Data
            foreach (var item in filteredForms)
            {
                _1099_B f1099_B = item as _1099_B;
                List<FieldData> items = f1099_B.ToFieldData();

                data.Add(items);
            }


            List<List<FieldData>> dataToPrint = this.FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Printable,
                parameters.DefaultData);

            Stream template = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(template, parameters.IsDraft, parameters.PrintType ==
                PrintParameters.PrintTypeEnum.Copy);

            foreach (List<FieldData> pagedata in dataToPrint)
            {
                generator.ApplyDataToPage(pagedata);
            }

            List<string> filenames = generator.SaveToFiles();
            Render r = new Render(filenames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            r.PrintPdf();
        }

        /// <summary>
        /// Fills data based on information supplied 
        /// </summary>
        /// <param name="data">Actual Form Data</param>
        /// <param name="numberOfFormsPerPage">Number of forms per page</param>
        /// <param name="sameRecipientPerPage">Same value per page</param>
        /// <returns>Transformed data to be applied on pages (and on forms per page print)</returns>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage,
            bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            // Returns one FieldData list per page; any field name containing "#" gets the form's
            // slot number (1 to numberOfFormsPerPage) appended. Both branches read
            // defaultData.Count, so it must not be null.
            List<List<FieldData>> dataToAdd = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                // Every form gets a page of its own and is repeated in each slot: at 2 per page,
                // "Amt#" appears as "Amt#1" and "Amt#2". All of defaultData is appended after each
                // repetition as the same instances, not clones.
                foreach (List<FieldData> fdItem in data)
                {
                    List<FieldData> newList = new List<FieldData>();

                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (FieldData fd in fdItem)
                        {
                            FieldData nfd = fd.Clone();
                            if (nfd.Name.Contains("#"))
                                nfd.Name += formNo;


                            newList.Add(nfd);
                        }

                        if (defaultData.Count > 0)
                            newList.AddRange(defaultData);
                    }

                    dataToAdd.Add(newList);
                }
            }
            else
            {
                int formNo = 1;
                List<FieldData> newList = new List<FieldData>();

                foreach (List<FieldData> fdItem in data)
                {
                    foreach (FieldData fd in fdItem)
                    {
                        FieldData nfd = fd.Clone();
                        if (nfd.Name.Contains("#"))
                            nfd.Name += formNo;

                        newList.Add(nfd);
                    }

                    if (defaultData.Count > 0)
                    {
                        // Adds just the defaults whose name ends with the slot number string; for
                        // slot 2, "Box2" matches and "Box1" does not.
                        List<FieldData> defaultDataWithCount = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newList.AddRange(defaultDataWithCount);
                    }

                    // A filled page is saved and formNo reset to 0, which the increment below
                    // returns to 1. For 2 per page and three forms, forms one and two make page
                    // one, and form three begins page two in slot 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        dataToAdd.Add(newList);
                        formNo = 0;
                        newList = new List<FieldData>();
                    }

                    formNo++;
                }

                // Keeps a trailing page with empty slots; at one form per page each form has
                // flushed already, so the list is empty here.
                if (newList.Count > 0)
                    dataToAdd.Add(newList);
            }

            return dataToAdd;
        }
    }
}
