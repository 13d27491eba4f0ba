// The host's part, and no more: reads 1099-B records from a JSON file, validates them, stores them
// through the class that [DataOperationClass] names, and exports and prints them through every
// layout whose attributes name the 1099-B for 2023.
// Usage: dotnet run --project example -- example/records.json <output folder>
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using FireFormData.Forms2023;
using FireFormInterfaces;

// Exits with code 2 unless exactly the JSON path and the output folder are given; 0 is returned
// only after every stage below has run.
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Example <records.json> <output folder>");
    return 2;
}

List<_1099_B> records = JsonSerializer.Deserialize<List<_1099_B>>(File.ReadAllText(args[0]));
// The storage and print interfaces take List<object>, and Cast keeps the same record objects, so
// setting CORRECTED_ on records further down is also seen through forms.
List<object> forms = records.Cast<object>().ToList();

Console.WriteLine("== Validation");
foreach (_1099_B record in records)
{
    ValidationResult result = record.Validate();
    Console.WriteLine($"record {result.Id}: {(result.IsValid ? "valid" : "invalid")} {result.Message}");
}

Console.WriteLine("== Database");
SqlConnection connection = new SqlConnection("Server=localhost;Database=Forms2023");
connection.Open();
string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FireFormData", "Forms2023", "1099-B.sql"));
// GO is a batch separator for client tools rather than SQL, so the script is cut at lines holding
// only GO (upper case, as the pattern is case-sensitive) and each non-blank batch runs as its own
// command.
foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
{
    new SqlCommand { Connection = connection, CommandText = batch }.ExecuteNonQuery();
}
// The storage class is read from the record class's [DataOperationClass] and created through its
// parameterless constructor.
Type operationsType = typeof(_1099_B).GetCustomAttribute<DataOperationClassAttribute>().Type;
IDatabaseOperations operations = (IDatabaseOperations)Activator.CreateInstance(operationsType);
operations.SetConnection(new HostConnection { Connection = connection });

Report("insert", operations.Insert(forms));
// Fresh records carrying only the Id; the loop after Select prints the values that Select put into
// these same objects.
List<object> fetched = records.Select(r => (object)new _1099_B { Id = r.Id }).ToList();
Report("select", operations.Select(fetched));
foreach (_1099_B record in fetched)
{
    Console.WriteLine($"  selected {record.Id}: {record.RECIPIENTS_name1_} {record.RECIPIENTS_name2_}, TIN {record.RECIPIENTS_TIN_}, proceeds {record.Proceeds_}, sold {record.Date_sold_:MM/dd/yyyy}");
}
records.ForEach(r => r.CORRECTED_ = true);
Report("update", operations.Update(forms));
Report("delete", operations.Delete(forms));

Console.WriteLine("== Export and print");
Directory.CreateDirectory(args[1]);
IEnumerable<Type> layouts = typeof(_1099_B).Assembly.GetTypes().Where(t =>
    typeof(IPrint).IsAssignableFrom(t)
    && t.GetCustomAttribute<FormTypeAttribute>()?.FormType == "1099-B"
    && t.GetCustomAttribute<FormYearAttribute>()?.Year == 2023);
foreach (Type layout in layouts.OrderBy(t => t.Name))
{
    IPrint print = (IPrint)Activator.CreateInstance(layout);
    string path = Path.Combine(args[1], layout.GetCustomAttribute<PrintAttribute>().FileName);
    // A new PrintParameters has the first member of each enum, Original and Copy, with IsDraft
    // false and zero offsets.
    using (Stream pdf = print.PrintToPDF(forms, new PrintParameters()))
    using (FileStream file = File.Create(path))
    {
        pdf.CopyTo(file);
    }
    print.Print(forms, new PrintParameters());
    Console.WriteLine($"{layout.Name}: wrote {path} and printed it");
}
return 0;

static void Report(string operation, DatabaseOperationResult result)
{
    Console.WriteLine($"{operation}: {(result.Success ? "ok" : "failed: " + result.Exception.Message)}");
}

/// <summary>
/// Transaction is never set here, so the operations get a null transaction and run their commands
/// outside one.
/// </summary>
class HostConnection : IDatabaseConnection
{
    public SqlConnection Connection { get; set; }

    public SqlTransaction Transaction { get; set; }
}
