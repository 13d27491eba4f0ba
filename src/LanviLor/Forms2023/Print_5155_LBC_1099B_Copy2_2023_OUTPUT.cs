/*
 * Prints 2023 1099-B Copy 2 forms onto a second embedded template with two slots per page. The
 * result is returned as a PDF stream or sent to the printer. The pipeline is the same in both
 * methods. It selects I_1099_B inputs, gets each one's fields from _1099_B, and pages them in
 * FillFormsData. It then writes every page through a Generate created from the embedded resource,
 * with draft and SSA_2881 flags taken from the parameters.
 */
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2023;

[FormType("1099-B")]
[FormYear(2023)]
[Print("5155_LBC-1099B-Copy2-2023-OUTPUT.pdf")]
public class Print_5155_LBC_1099B_Copy2_2023_OUTPUT : IPrint
{
    /// <summary>
    /// The template is loaded by this manifest name; if nothing is embedded under it, the stream is
    /// null.
    /// </summary>
    public const string RESOURCE_NAME = "6d403367-2f3c-467d-848d-4158a63a7367";
    /// <summary>
    /// Two slots per page: Original mode writes two copies of each form, and packed mode places two
    /// forms per page.
    /// </summary>
    public const int FORMS_PER_PAGE = 2;

	/// <summary>
	/// The check uses the runtime type, so subclasses and other implementers of I_1099_B pass, and
	/// other objects are dropped.
	/// </summary>
	public List<I_1099_B> ExtractOperableItems(List<object> objects)
    {
        Type requiredType = typeof(I_1099_B);

        List<I_1099_B> result = objects
            .Where(q => requiredType.IsAssignableFrom(q.GetType()))
            .Select(q => (I_1099_B)q)
            .ToList();

        return result;
    }

    public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
    {
        List<I_1099_B> operableItems = ExtractOperableItems(forms);
        if (operableItems.Count == 0)
        {
            throw new Exception("No printable forms found");
        }

        List<List<FieldData>> data = new List<List<FieldData>>();

        foreach (I_1099_B form in operableItems)
        {
            // Any I_1099_B implementation other than _1099_B casts to null and then fails when
            // ToFieldData is called on it.
            _1099_B f = form as _1099_B;
            List<FieldData> row = f.ToFieldData();
            data.Add(row);
        }

        data = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original, parameters.DefaultData);

        Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME);
        Generate g = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.SSA_2881);

        foreach (List<FieldData> row in data)
        {
            g.ApplyDataToPage(row);
        }

        // The bytes are read into memory before File.Delete, so the returned MemoryStream stays
        // valid after the temp file is gone.
        string resultPath = Path.GetTempFileName();
        g.Save(resultPath);

        MemoryStream ms = new MemoryStream(File.ReadAllBytes(resultPath));
        ms.Position = 0;

        File.Delete(resultPath);

        return ms;
    }
    public void Print(List<object> forms, PrintParameters parameters)
    {
        List<I_1099_B> operableItems = ExtractOperableItems(forms);
        if (operableItems.Count == 0)
        {
            throw new Exception("No printable forms found");
        }

        List<List<FieldData>> data = new List<List<FieldData>>();

        foreach (I_1099_B form in operableItems)
        {
            _1099_B f = form as _1099_B;
            List<FieldData> row = f.ToFieldData();
            data.Add(row);
        }

        data = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original, parameters.DefaultData);

        Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME);
        Generate g = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.SSA_2881);

        foreach (List<FieldData> row in data)
        {
            g.ApplyDataToPage(row);
        }

        // SaveToFiles yields the paths that Render prints, applying the pre-printed offsets from
        // the parameters.
        List<string> paths = g.SaveToFiles();
        Render r = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
        r.PrintPdf();
    }

    private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
    {
        List<List<FieldData>> result = new List<List<FieldData>>();

        if (sameRecipientPerPage)
        {
            foreach (var item in data)
            {
                List<FieldData> currentPage = new List<FieldData>();
                // In Original mode, each field of one form is cloned twice, with "#" names ending
                // in 1 and then in 2. The full default list is added after each clone set.
                for (int i = 1; i <= numberOfFormsPerPage; i++)
                {
                    foreach (FieldData field in item)
                    {
                        FieldData c = field.Clone();
                        if (c.Name.Contains("#"))
                        {
                            c.Name += i;
                        }
                        currentPage.Add(c);
                    }
                    if (defaultData.Count>0)
                    {
                        currentPage.AddRange(defaultData);
                    }
                }
                result.Add(currentPage);
            }
        }
        else
        {
            int formNo = 1;
            List<FieldData> current = new List<FieldData>();
            foreach (List<FieldData> row in data)
            {
                foreach (FieldData field in row)
                {
                    FieldData c = field.Clone();
                    if (c.Name.Contains("#"))
                    {
                        c.Name += formNo;
                    }
                    current.Add(c);
                }
                if (defaultData.Count > 0)
                {
                    // Defaults are matched to the slot by the trailing text of their names, e.g.
                    // slot 2 takes names ending in "2".
                    List<FieldData> df = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                    current.AddRange(df);
                }
                // For example, four forms fill slots 1 and 2 on two pages. The page closes at slot
                // 2, and formNo is set to 0 so the increment below starts the next page at 1.
                if (formNo>=numberOfFormsPerPage)
                {
                    result.Add(current);
                    formNo = 0;
                    current = new List<FieldData>();
                }
                formNo++;
            }

            // With four forms nothing is left here; with five, the fifth form is added as a last
            // page with only slot 1 filled.
            if (current.Count > 0)
            {
                result.Add(current);
            }
        }

        return result;
    }
}
