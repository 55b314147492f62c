/*
 * Every theory runs once for each wrapper type against the in-memory engine, covering report
 * building, PDF output and reopening, data tables, options and variables, templates, error codes
 * and error mode, unique file names, version numbers, the font file and scripts. A test builds its
 * own wrapper through Attach and keeps its files in dir, which Dispose removes afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WfrLib;
using WfrStubs;
using Xunit;

namespace WfrLib.Tests
{
    // Each job runs through PdfClient and PdfServer, joined to the engine stand-in by ComHost.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own empty
        /// directory, and Dispose deletes it recursively with all the files the test wrote.
        /// </summary>
        readonly String dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Feeds both wrapper types to every theory, so every scenario runs once per wrapper.
        /// </summary>
        public static TheoryData<Type> Wrappers = new TheoryData<Type> { typeof(PdfClient), typeof(PdfServer) };

        static dynamic Attach(Type type)
        {
            return(ComHost.Attach(Activator.CreateInstance(type)));
        }

        // A report with one page of the given size, written to a file in dir.
        String WritePdf(dynamic pdf, String name, int width, int height)
        {
            String file = Path.Combine(dir, name);
            pdf.Create();
            pdf.AddPage(width, height);
            Assert.Equal(0, pdf.PdfOut(file));
            pdf.Close();
            return(file);
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void ReportWithStylePagesAndItemsIsCountedAndClosed(Type type)
        {
            dynamic pdf = Attach(type);
            Assert.Equal(0, pdf.Create());
            Assert.Equal(0, pdf.AddStyle("bold", "font-weight:bold"));
            // AddPage and AddItem return the new count of pages or items, so the values work as
            // page and item numbers.
            Assert.Equal(1, pdf.AddPage(595, 842));
            Assert.Equal(1, pdf.AddItem("text", 10, 20, 100, 40, "bold", "", "A"));
            Assert.Equal(2, pdf.AddPage(842, 595, "landscape"));
            Assert.Equal(2, pdf.AddItem("text", 10, 20, 100, 40, "", "", "B"));
            // Placed from item 1's top left, on item 1's page.
            Assert.Equal(3, pdf.AddItemEx("text", 1, 5, 30, 50, 45, "", "", "C"));
            // AddItemEx places its item on an existing page, so the page count stays 2.
            Assert.Equal(2, pdf.GetPageCount());
            String image = Encoding.ASCII.GetString(pdf.GetPdfImage());
            // Item 1 sits at (10, 20), and adding the offset (5, 30) gives (15, 50). The renderer
            // flips y on the 842-high page: 842 - 50 - 10 = 782. C is rendered on page 1, so it
            // comes before B on page 2.
            Assert.True(image.IndexOf("15 782 Td (C)") < image.IndexOf("(B)"));
            Assert.Equal(0, pdf.Close());
            // With no report open the call fails, and because the error mode is still 0 it returns
            // -1 instead of throwing.
            Assert.Equal(-1, pdf.GetPageCount());
            pdf.Dispose();
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void PdfOutFileOpensWithItsPages(Type type)
        {
            dynamic pdf = Attach(type);
            String file = WritePdf(pdf, "out.pdf", 300, 400);
            // The engine reads the pages back from the file's MediaBox entries, so the one 300 x
            // 400 page comes back.
            Assert.Equal(0, pdf.Open(file, "user", "secret"));
            Assert.Equal(1, pdf.GetPageCount());
            Assert.Contains("/MediaBox [0 0 300 400]", Encoding.ASCII.GetString(pdf.GetPdfImage()));
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void ImportedDataIsReadSearchedWrittenAndEmptied(Type type)
        {
            dynamic pdf = Attach(type);
            String csv = Path.Combine(dir, "people.csv");
            // A header line and two records. The trailing newline adds no empty record.
            File.WriteAllText(csv, "name,city\nAiko,Osaka\nBen,Leeds\n");
            Assert.Equal(0, pdf.Import("people", 0, csv));
            int id = pdf.GetDataId("people");
            Assert.Equal(2, pdf.GetDataCountX(id));
            Assert.Equal(2, pdf.GetDataCountY(id));
            // city is field 1, and record 1 is the second data line because the header is not
            // counted as a record.
            Assert.Equal("Leeds", pdf.GetDataValue(id, pdf.SearchDataX(id, "city"), 1));
            Assert.Equal(-1, pdf.SearchDataX(id, "age"));
            // Writing past the edge grows the table: one empty field name is added, and the
            // records are padded out to four.
            Assert.Equal(0, pdf.SetDataValue(id, 2, 3, "x"));
            Assert.Equal(3, pdf.GetDataCountX(id));
            Assert.Equal(4, pdf.GetDataCountY(id));
            Assert.Equal("x", pdf.GetDataValue(id, 2, 3));
            // Initializing an existing name keeps its id but replaces the table with an empty one.
            Assert.Equal(id, pdf.GetDataId("people", true));
            Assert.Equal(0, pdf.GetDataCountY(id));
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void OptionsAndVariablesAreReadBackThroughGetInfo(Type type)
        {
            dynamic pdf = Attach(type);
            Assert.Equal(0, pdf.SetVariable("title", "Report"));
            Assert.Equal(0, pdf.SetOption("paper", "A4"));
            // Pairs split on ';' and then at the first '=', so paper is overwritten with A3 and
            // copies is added as the text "2".
            Assert.Equal(0, pdf.SetOptions("copies=2;paper=A3"));
            // An option hides a variable of the same name.
            Assert.Equal(0, pdf.SetVariable("paper", "B5"));
            Assert.Equal("Report", pdf.GetInfo("title"));
            Assert.Equal("A3", pdf.GetInfo("paper"));
            Assert.Equal("2", pdf.GetInfo("copies"));
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void TemplatePagesAreAddedAsReports(Type type)
        {
            dynamic pdf = Attach(type);
            String template = WritePdf(pdf, "template.pdf", 300, 400);
            pdf.Create();
            // There is no template yet, so AddReport fails with -1 and adds no pages.
            Assert.Equal(-1, pdf.AddReport());
            Assert.Equal(0, pdf.LoadTemplate(template));
            Assert.Equal(0, pdf.AddReport());
            // Each AddReport appends a copy of the template's single page, so two calls give two
            // pages.
            Assert.Equal(0, pdf.AddReport());
            Assert.Equal(2, pdf.GetPageCount());
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void PdfImageIsThePdfOutBytesAndNullWithoutReport(Type type)
        {
            dynamic pdf = Attach(type);
            String file = Path.Combine(dir, "image.pdf");
            pdf.Create();
            pdf.AddPage(595, 842);
            pdf.AddItem("text", 10, 20, 100, 40, "", "", "value");
            Byte[] image = pdf.GetPdfImage();
            pdf.PdfOut(file);
            // Both calls render the same open report, so the image matches the written file byte
            // for byte.
            Assert.Equal(File.ReadAllBytes(file), image);
            pdf.Close();
            // With no report open, rendering fails and the image call returns null instead of
            // bytes.
            Assert.Null(pdf.GetPdfImage());
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void ErrorsAreReportedByCodeThenThrownAfterSetErrorMode(Type type)
        {
            dynamic pdf = Attach(type);
            pdf.Create();
            // The new report has no page yet, so AddItem fails with -1 and records the error.
            Assert.Equal(-1, pdf.AddItem("text", 0, 0, 10, 10, "", "", "no page"));
            Assert.Equal(-1, pdf.GetLastErrorCode());
            Assert.NotEqual("", pdf.GetLastErrorMsg());
            pdf.AddPage(595, 842);
            // Every call clears the last error first, so a successful AddPage resets the code to
            // 0.
            Assert.Equal(0, pdf.GetLastErrorCode());
            pdf.SetErrorMode(1);
            // The missing file raises an IOException, which becomes code -2. Because error mode 1
            // is set, it is thrown as a COMException carrying that code.
            COMException error = Assert.Throws<COMException>(() => { pdf.Open(Path.Combine(dir, "missing.pdf")); });
            Assert.Equal(-2, error.ErrorCode);
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void UniqueFileNamesDiffer(Type type)
        {
            dynamic pdf = Attach(type);
            // The extension may be given with or without its dot; the dot is trimmed, so both
            // names end in ".pdf". The first file is created empty, which makes the second call
            // take the next number.
            String first = pdf.GetUniqueFileName(dir, "tmp", ".pdf");
            String second = pdf.GetUniqueFileName(dir, "tmp", "pdf");
            Assert.NotEqual(first, second);
            Assert.True(File.Exists(first) && File.Exists(second) && second.EndsWith(".pdf"));
            // A missing directory makes the call fail, so it returns "" and leaves code -2.
            Assert.Equal("", pdf.GetUniqueFileName(Path.Combine(dir, "missing"), "tmp", "pdf"));
            Assert.Equal(-2, pdf.GetLastErrorCode());
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void VersionInfoGivesTwoDigitsAPart(Type type)
        {
            dynamic pdf = Attach(type);
            Version version = typeof(ComHost).Assembly.GetName().Version;
            Assert.Equal(version.Major * 100 + version.Minor, pdf.GetVersionInfo(2));
            Assert.Equal(version.Major * 1000000 + version.Minor * 10000 + version.Build * 100 + version.Revision, pdf.GetVersionInfo());
        }

        [Theory, MemberData(nameof(Wrappers))]
        public void FontFileAndScriptsAreAccepted(Type type)
        {
            dynamic pdf = Attach(type);
            String font = Path.Combine(dir, "font.bdf");
            // Only the file's existence is checked, so an empty file is accepted once it is
            // written.
            Assert.Equal(-2, pdf.SetFontFile(font));
            File.WriteAllText(font, "");
            Assert.Equal(0, pdf.SetFontFile(font));
            // DataScript needs an existing data name. GetDataId creates an empty "people" table,
            // after which the same call succeeds.
            Assert.Equal(-4, pdf.DataScript("people", "check", "script"));
            pdf.GetDataId("people");
            Assert.Equal(0, pdf.DataScript("people", "check", "script"));
            Assert.Equal(0, pdf.ItemScript("script"));
        }
    }
}
