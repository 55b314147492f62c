// Stand-in for the report engine (a renderer, not rebuilt here): an in-memory engine that
// computes every answer from the calls it was given and writes plain PDF files whose items are
// Helvetica text. Sizes and places are PDF points from the page's top left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace WfrStubs
{
    public class PdfEngine : WfrCom_PdfServer.CtrlObject
    {
        class Page
        {
            public int Width, Height;
            public String Orient;
            public int[] Margins;
        }

        class Item
        {
            public Page Page;
            public int X1, Y1, X2, Y2;
            public String Type, Style, Property, Value;
        }

        class Data
        {
            public String Name;
            public List<String> Fields = new List<String>();
            public List<List<String>> Records = new List<List<String>>();
        }

        class EngineError : Exception
        {
            public readonly int Code;
            public EngineError(int code, String message) : base(message) { Code = code; }
        }

        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        int lastCode = 0;
        String lastMsg = "";
        int errorMode = 0;
        int errorLevel = 0;
        Dictionary<String, String> variables = new Dictionary<String, String>();
        Dictionary<String, String> options = new Dictionary<String, String>();
        String fontFile = "";

        // The open report; pages is null while none is open.
        List<Page> pages;
        List<Item> items;
        Dictionary<String, String> styles;
        List<Page> template;
        List<Data> data = new List<Data>();
        Dictionary<String, String> scripts = new Dictionary<String, String>();

        // =======================================================
        // エラー
        // =======================================================

        // Runs one call: clears the last error, and turns a failure into its code (or throws it
        // as a COMException when the error mode asks so).
        T Call<T>(Func<T> body, Func<int, T> failed)
        {
            lastCode = 0;
            lastMsg = "";
            try
            {
                return(body());
            }
            catch (Exception e) when (e is EngineError || e is IOException || e is UnauthorizedAccessException)
            {
                lastCode = e is EngineError error ? error.Code : -2;
                lastMsg = e.Message;
                if (errorMode != 0)
                {
                    throw new COMException(lastMsg, lastCode);
                }
                return(failed(lastCode));
            }
        }

        int Call(Func<int> body)
        {
            return(Call(body, code => code));
        }

        String Call(Func<String> body)
        {
            return(Call(body, code => ""));
        }

        static EngineError Error(int code, String message)
        {
            return(new EngineError(code, message));
        }

        void NeedReport()
        {
            if (pages == null)
            {
                throw Error(-1, "no report is open");
            }
        }

        int DataIndex(String name)
        {
            return(data.FindIndex(d => d.Name == name));
        }

        Data FindData(int data_id)
        {
            if (data_id < 1 || data_id > data.Count)
            {
                throw Error(-4, "unknown data id " + data_id);
            }
            return(data[data_id - 1]);
        }

        public int GetLastErrorCode()
        {
            return(lastCode);
        }

        public String GetLastErrorMsg()
        {
            return(lastMsg);
        }

        public void SetErrorMode(int mode, int level)
        {
            Call(() => { errorMode = mode; errorLevel = level; return(0); });
        }

        // =======================================================
        // 帳票
        // =======================================================

        void Start(List<Page> firstPages)
        {
            if (pages != null)
            {
                throw Error(-1, "a report is already open");
            }
            pages = firstPages;
            items = new List<Item>();
            styles = new Dictionary<String, String>();
        }

        public int Create()
        {
            return(Call(() => { Start(new List<Page>()); return(0); }));
        }

        public int Open(String file, String user, String password)
        {
            return(Call(() => { Start(ReadPages(file)); return(0); }));
        }

        public int Close()
        {
            return(Call(() =>
            {
                NeedReport();
                pages = null;
                items = null;
                styles = null;
                template = null;
                data.Clear();
                scripts.Clear();
                return(0);
            }));
        }

        public int GetPageCount()
        {
            return(Call(() => { NeedReport(); return(pages.Count); }));
        }

        public int AddPage(int width, int height, String orient, int margin_left, int margin_top, int margin_right, int margin_bottom)
        {
            return(Call(() =>
            {
                NeedReport();
                if (width < 1 || height < 1)
                {
                    throw Error(-3, "page width and height must be at least 1");
                }
                pages.Add(new Page { Width = width, Height = height, Orient = orient, Margins = new[] { margin_left, margin_top, margin_right, margin_bottom } });
                return(pages.Count);
            }));
        }

        public int AddStyle(String style_name, String property)
        {
            return(Call(() => { NeedReport(); styles[style_name] = property; return(0); }));
        }

        int Add(Page page, String type_name, int x1, int y1, int x2, int y2, String style_name, String property, String value)
        {
            if (!String.IsNullOrEmpty(style_name) && !styles.ContainsKey(style_name))
            {
                throw Error(-3, "style not defined: " + style_name);
            }
            items.Add(new Item { Page = page, Type = type_name, X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Style = style_name, Property = property, Value = value });
            return(items.Count);
        }

        public int AddItem(String type_name, int x1, int y1, int x2, int y2, String style_name, String property, String value)
        {
            return(Call(() =>
            {
                NeedReport();
                if (pages.Count == 0)
                {
                    throw Error(-1, "no page yet");
                }
                return(Add(pages[pages.Count - 1], type_name, x1, y1, x2, y2, style_name, property, value));
            }));
        }

        public int AddItemEx(String type_name, int base_item_id, int x1, int y1, int x2, int y2, String style_name, String property, String value)
        {
            return(Call(() =>
            {
                NeedReport();
                if (base_item_id < 1 || base_item_id > items.Count)
                {
                    throw Error(-3, "base item not defined: " + base_item_id);
                }
                Item base_item = items[base_item_id - 1];
                return(Add(base_item.Page, type_name, base_item.X1 + x1, base_item.Y1 + y1, base_item.X1 + x2, base_item.Y1 + y2, style_name, property, value));
            }));
        }

        public int LoadTemplate(String file_name)
        {
            return(Call(() => { NeedReport(); template = ReadPages(file_name); return(0); }));
        }

        public int AddReport()
        {
            return(Call(() =>
            {
                NeedReport();
                if (template == null)
                {
                    throw Error(-1, "no template loaded");
                }
                pages.AddRange(template.Select(page => new Page { Width = page.Width, Height = page.Height, Orient = page.Orient, Margins = page.Margins }));
                return(0);
            }));
        }

        // =======================================================
        // PDF
        // =======================================================

        // Reads the pages, by their MediaBox, of a PDF that PdfOut wrote.
        static List<Page> ReadPages(String file)
        {
            String pdf = Latin1.GetString(File.ReadAllBytes(file));
            if (!pdf.StartsWith("%PDF-"))
            {
                throw Error(-2, "not a PDF file: " + file);
            }
            return(Regex.Matches(pdf, @"/MediaBox \[0 0 (\d+) (\d+)\]").Cast<Match>()
                .Select(m => new Page { Width = int.Parse(m.Groups[1].Value), Height = int.Parse(m.Groups[2].Value), Orient = "", Margins = new int[4] })
                .ToList());
        }

        static String Escape(String text)
        {
            return((text ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"));
        }

        Byte[] Render()
        {
            NeedReport();
            List<String> objects = new List<String> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            StringBuilder kids = new StringBuilder();
            foreach (Page page in pages)
            {
                // Latin1 writes one byte per character, so the stream's length is its text's length.
                StringBuilder text = new StringBuilder();
                foreach (Item item in items.Where(item => item.Page == page))
                {
                    text.Append($"BT /F1 10 Tf {item.X1} {page.Height - item.Y1 - 10} Td ({Escape(item.Value)}) Tj ET\n");
                }
                objects.Add($"<< /Length {text.Length} >>\nstream\n{text}endstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {page.Width} {page.Height}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Append($"{objects.Count} 0 R ");
            }
            objects[1] = $"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return(Latin1.GetBytes(pdf.ToString()));
        }

        public int PdfOut(String file, String option)
        {
            return(Call(() => { File.WriteAllBytes(file, Render()); return(0); }));
        }

        public object GetPdfImage(String option)
        {
            return(Call<object>(() => Render(), code => null));
        }

        // =======================================================
        // データ
        // =======================================================

        // Reads a comma-separated text file: field names on the first line, a record on each other.
        public int Import(String name, int type, String info1, String info2, String option, String image_folder)
        {
            return(Call(() =>
            {
                String[] lines = File.ReadAllLines(info1).Where(line => line.Length > 0).ToArray();
                Data imported = new Data { Name = name };
                if (lines.Length > 0)
                {
                    imported.Fields.AddRange(lines[0].Split(','));
                    imported.Records.AddRange(lines.Skip(1).Select(line => line.Split(',').ToList()));
                }
                int index = DataIndex(name);
                if (index < 0)
                {
                    data.Add(imported);
                } else
                {
                    data[index] = imported;
                }
                return(0);
            }));
        }

        public int GetDataId(String name, int initialize)
        {
            return(Call(() =>
            {
                int index = DataIndex(name);
                if (index < 0)
                {
                    data.Add(new Data { Name = name });
                    return(data.Count);
                }
                if (initialize == 1)
                {
                    data[index] = new Data { Name = name };
                }
                return(index + 1);
            }));
        }

        public int GetDataCountX(int data_id)
        {
            return(Call(() => FindData(data_id).Fields.Count));
        }

        public int GetDataCountY(int data_id)
        {
            return(Call(() => FindData(data_id).Records.Count));
        }

        public int SearchDataX(int data_id, String field_name)
        {
            return(Call(() => FindData(data_id).Fields.IndexOf(field_name)));
        }

        public String GetDataValue(int data_id, int x, int y)
        {
            return(Call(() =>
            {
                Data found = FindData(data_id);
                if (x < 0 || y < 0 || x >= found.Fields.Count || y >= found.Records.Count)
                {
                    throw Error(-4, $"unknown cell {x}, {y}");
                }
                List<String> record = found.Records[y];
                return(x < record.Count ? record[x] : "");
            }));
        }

        public int SetDataValue(int data_id, int x, int y, String value)
        {
            return(Call(() =>
            {
                Data found = FindData(data_id);
                if (x < 0 || y < 0)
                {
                    throw Error(-4, $"unknown cell {x}, {y}");
                }
                while (found.Fields.Count <= x)
                {
                    found.Fields.Add("");
                }
                while (found.Records.Count <= y)
                {
                    found.Records.Add(new List<String>());
                }
                List<String> record = found.Records[y];
                while (record.Count <= x)
                {
                    record.Add("");
                }
                record[x] = value;
                return(0);
            }));
        }

        // The stand-in has no script engine: scripts are kept, never run.
        public int DataScript(String data_name, String script_name, String script)
        {
            return(Call(() =>
            {
                if (DataIndex(data_name) < 0)
                {
                    throw Error(-4, "unknown data: " + data_name);
                }
                scripts[data_name + "/" + script_name] = script;
                return(0);
            }));
        }

        public int ItemScript(String script)
        {
            return(Call(() => { scripts[""] = script; return(0); }));
        }

        // =======================================================
        // 設定／情報
        // =======================================================

        public int SetVariable(String name, String value)
        {
            return(Call(() => { variables[name] = value; return(0); }));
        }

        public int SetOption(String name, String value)
        {
            return(Call(() => { options[name] = value; return(0); }));
        }

        public int SetOptions(String options)
        {
            return(Call(() =>
            {
                String[] pairs = options.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                String bad = pairs.FirstOrDefault(pair => !pair.Contains("="));
                if (bad != null)
                {
                    throw Error(-3, "option without '=': " + bad);
                }
                foreach (String pair in pairs)
                {
                    int split = pair.IndexOf('=');
                    this.options[pair.Substring(0, split)] = pair.Substring(split + 1);
                }
                return(0);
            }));
        }

        public String GetInfo(String info_name)
        {
            return(Call(() =>
            {
                if (options.TryGetValue(info_name, out String value) || variables.TryGetValue(info_name, out value))
                {
                    return(value);
                }
                throw Error(-4, "unknown name: " + info_name);
            }));
        }

        public int SetFontFile(String font_file)
        {
            return(Call(() =>
            {
                if (!File.Exists(font_file))
                {
                    throw Error(-2, "font file not found: " + font_file);
                }
                fontFile = font_file;
                return(0);
            }));
        }

        // The stub assembly's version, its first level parts, each as two decimal digits.
        public int GetVersionInfo(int level)
        {
            return(Call(() =>
            {
                if (level < 1 || level > 4)
                {
                    throw Error(-3, "level must be 1 to 4");
                }
                Version version = typeof(PdfEngine).Assembly.GetName().Version;
                return(new[] { version.Major, version.Minor, version.Build, version.Revision }.Take(level).Aggregate(0, (sum, part) => sum * 100 + part % 100));
            }));
        }

        // dir / fname + the first free number + "." + ext, created empty so that it stays taken.
        public String GetUniqueFileName(String dir, String fname, String ext)
        {
            return(Call(() =>
            {
                if (!Directory.Exists(dir))
                {
                    throw Error(-2, "directory not found: " + dir);
                }
                for (int number = 1; ; number++)
                {
                    String path = Path.Combine(dir, fname + number + "." + ext.TrimStart('.'));
                    if (!File.Exists(path))
                    {
                        File.Create(path).Dispose();
                        return(path);
                    }
                }
            }));
        }
    }
}
