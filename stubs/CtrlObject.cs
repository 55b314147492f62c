// Stand-in for the report engine's two COM interop assemblies (WfrCom_PdfClient and
// WfrCom_PdfServer): it declares only the members that src/PdfClient.cs and src/PdfServer.cs call.
// On Windows, the interop assemblies of the installed engine take its place.
using System;

namespace WfrCom_PdfClient
{
    public interface CtrlObject
    {
        int GetLastErrorCode();
        String GetLastErrorMsg();
        int Close();
        int Open(String file, String user, String password);
        int Create();
        int GetPageCount();
        int Import(String name, int type, String info1, String info2, String option, String image_folder);
        int SetVariable(String name, String value);
        int SetOptions(String options);
        int SetOption(String name, String value);
        int GetDataId(String name, int initialize);
        String GetDataValue(int data_id, int x, int y);
        int SetDataValue(int data_id, int x, int y, String value);
        int GetDataCountX(int data_id);
        int GetDataCountY(int data_id);
        int SearchDataX(int data_id, String field_name);
        int AddReport();
        void SetErrorMode(int mode, int level);
        int GetVersionInfo(int level);
        int SetFontFile(String font_file);
        int DataScript(String data_name, String script_name, String script);
        int ItemScript(String script);
        String GetInfo(String info_name);
        int PdfOut(String file, String option);
        object GetPdfImage(String option);
        int AddPage(int width, int height, String orient, int margin_left, int margin_top, int margin_right, int margin_bottom);
        int AddStyle(String style_name, String property);
        int AddItem(String type_name, int x1, int y1, int x2, int y2, String style_name, String property, String value);
        int LoadTemplate(String file_name);
        String GetUniqueFileName(String dir, String fname, String ext);
        int AddItemEx(String type_name, int base_item_id, int x1, int y1, int x2, int y2, String style_name, String property, String value);
    }
}

namespace WfrCom_PdfServer
{
    // The server object offers the same members as the client object.
    public interface CtrlObject : WfrCom_PdfClient.CtrlObject
    {
    }
}
