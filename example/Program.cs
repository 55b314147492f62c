// Example: one page per record of a CSV file, one item per field ("field: value").
//   dotnet run --project example -- DATA.csv OUT.pdf
using System;
using System.IO;
using System.Linq;
using WfrLib;
using WfrStubs;

PdfClient pdf = ComHost.Attach(new PdfClient());
pdf.Create();
pdf.Import("data", 0, args[0]);
int data_id = pdf.GetDataId("data");
String[] fields = File.ReadLines(args[0]).First().Split(',');
for (int y = 0; y < pdf.GetDataCountY(data_id); y++)
{
    pdf.AddPage(595, 842);
    for (int i = 0; i < fields.Length; i++)
    {
        String value = pdf.GetDataValue(data_id, pdf.SearchDataX(data_id, fields[i]), y);
        pdf.AddItem("text", 50, 50 + 20 * i, 545, 65 + 20 * i, "", "", fields[i] + ": " + value);
    }
}
pdf.PdfOut(args[1]);
Console.WriteLine($"pages: {pdf.GetPageCount()}");
Console.WriteLine($"last error: {pdf.GetLastErrorCode()} {pdf.GetLastErrorMsg()}");
pdf.Dispose();
