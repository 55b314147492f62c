/*
 * Wraps one COM object created from the ProgID Wfr.PdfClient.3 and passes each report call
 * straight through to it, with the same arguments and return value. Instances come from
 * CreateObject, which builds the wrapper and then creates the COM object. The public constructor
 * alone leaves the COM reference unset. Every member works through the single wfrPdf reference, so
 * calls act on one COM instance in the order the caller makes them. Dispose releases that
 * reference at most once, because a creation flag guards it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WfrCom_PdfClient;

namespace WfrLib
{
    /// <summary>
    /// Holds no state of its own beyond the COM reference and its flag, so its behaviour is
    /// whatever the COM instance does with each forwarded call.
    /// </summary>
    public class PdfClient : IDisposable
    {
        /// <summary>
        /// Is set only by _CreateObject, so every forwarding method needs CreateObject to have run
        /// and Dispose not to have run yet.
        /// </summary>
        CtrlObject wfrPdf;
        /// <summary>
        /// Becomes true after creation and false after the first Dispose, which keeps a second
        /// Dispose or the finalizer from releasing the COM object again.
        /// </summary>
        Boolean    wfrPdf_create = false;
    
        // =======================================================
        // 生成／解放
        // =======================================================
    
        // コンストラクタ
        public PdfClient()
        {
        }
        
        // デストラクタ
        ~PdfClient()
        {
            // アンマネージ リソースのクリーンアップ処理。
            Dispose(false);
        }
        
        // オブジェクト作成
        //   戻り値 = PdfClient オブジェクト
        public static PdfClient CreateObject()
        {
            // Builds the wrapper with the empty constructor, then creates the COM object inside
            // it.
            PdfClient work = new PdfClient();
            // Its status value is ignored, because _CreateObject returns 0 whenever it does not
            // throw.
            work._CreateObject();
            return(work);
        }
        int _CreateObject()
        {
            // Type.GetTypeFromProgID returns null when the ProgID is not registered, and
            // Activator.CreateInstance then throws, so a missing component fails here before the
            // flag is set.
            wfrPdf = (CtrlObject)Activator.CreateInstance(Type.GetTypeFromProgID("Wfr.PdfClient.3"));
            // Set only after the cast succeeds, so a failed creation leaves nothing for Dispose to
            // release.
            wfrPdf_create = true;
            return(0);
        }
        
        // リソース解放
        public void Dispose()
        {
            // Dispose メソッドはオーバーライドしません。
            // このコードは変更しないでください。クリーンアップ コードを次の Dispose(Boolean disposing) の
            // オーバーロード可能な方法に入力してください。
            Dispose(true);
            // The COM reference has just been released, so the finalizer is suppressed and will
            // not run Dispose(false) later.
            GC.SuppressFinalize(this);
        }
    
        /// <summary>
        /// The disposing argument is not read, so the explicit path and the finalizer path release
        /// the COM object in the same way.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Skips the release when creation never finished or an earlier call already released
            // the object.
            if (wfrPdf_create)
            {
                Marshal.ReleaseComObject(wfrPdf);
            }
            // Cleared on every call, which makes repeated Dispose calls harmless.
            wfrPdf_create = false;
        }
    
        // =======================================================
        // 制御
        // =======================================================
    
        // エラーコード取得
        public int GetLastErrorCode()
        {
            // Reads the error state the COM object keeps after its last call, so call it right
            // after the call whose result returned a failure.
            return(wfrPdf.GetLastErrorCode());
        }
    
        // エラーメッセージ取得
        public String GetLastErrorMsg()
        {
            return(wfrPdf.GetLastErrorMsg());
        }
        
        // 帳票終了
        public int Close()
        {
            return(wfrPdf.Close());
        }
        
        // 帳票開始（読込）
        public int Open(String file, String user="", String password="")
        {
            // The user and password arguments default to empty strings, and those empty values are
            // passed on as they are.
            return(wfrPdf.Open(file,user,password));
        }
    
        // 帳票開始（新規）
        public int Create()
        {
            return(wfrPdf.Create());
        }
        
        // 帳票ページ数取得
        public int GetPageCount()
        {
            return(wfrPdf.GetPageCount());
        }
        
        // ファイルデータのインポート
        public int Import(String name, int type, String info1, String info2="", String option="", String image_folder="")
        {
            // The three trailing optional arguments default to empty strings and are always
            // forwarded, so the COM method gets all six arguments.
            return(wfrPdf.Import(name,type,info1,info2,option,image_folder));
        }
        
        // 環境変数設定
        public int SetVariable(String name, String value)
        {
            return(wfrPdf.SetVariable(name,value));
        }
        
        // 動作オプション集合指定
        public int SetOptions(String options)
        {
            return(wfrPdf.SetOptions(options));
        }
        
        // 動作オプション個別指定
        public int SetOption(String name, String value)
        {
            return(wfrPdf.SetOption(name,value));
        }
        
        // データＩＤの取得
        public int GetDataId(String name, Boolean initialize=false)
        {
            // The Boolean is turned into the integer the COM method takes: true sends 1 and false
            // sends 0.
            return(wfrPdf.GetDataId(name,initialize?1:0));
        }
        
        // データの取得
        public String GetDataValue(int data_id, int x, int y)
        {
            // The x and y values go through unchecked. GetDataCountX and GetDataCountY give the
            // extents for the same data_id.
            return(wfrPdf.GetDataValue(data_id,x,y));
        }
        
        // データの設定
        public int SetDataValue(int data_id, int x, int y, String value)
        {
            return(wfrPdf.SetDataValue(data_id,x,y,value));
        }
        
        // データ幅取得
        public int GetDataCountX(int data_id)
        {
            return(wfrPdf.GetDataCountX(data_id));
        }
        
        // データ高取得
        public int GetDataCountY(int data_id)
        {
            return(wfrPdf.GetDataCountY(data_id));
        }
        
        // データ項目名検索
        public int SearchDataX(int data_id, String field_name)
        {
            return(wfrPdf.SearchDataX(data_id,field_name));
        }
        
        // レポート設定
        public int AddReport()
        {
            return(wfrPdf.AddReport());
        }
        
        // エラー動作モード設定
        public void SetErrorMode(int mode, int level=0)
        {
            wfrPdf.SetErrorMode(mode,level);
        }
        
        // バージョン番号取得
        public int GetVersionInfo(int level=4)
        {
            // With no argument given, the level passed is 4.
            return(wfrPdf.GetVersionInfo(level));
        }
        
        // ビットマップ文字参照指定
        public int SetFontFile(String font_file)
        {
            return(wfrPdf.SetFontFile(font_file));
        }
        
        // データ入力制御スクリプト設定（データ単位）
        public int DataScript(String data_name, String script_name, String script)
        {
            return(wfrPdf.DataScript(data_name,script_name,script));
        }
        
        // 印刷制御スクリプト設定
        public int ItemScript(String script)
        {
            return(wfrPdf.ItemScript(script));
        }
        
        // 情報取得
        public String GetInfo(String info_name)
        {
            return(wfrPdf.GetInfo(info_name));
        }
        
        // 印刷結果ファイル出力
        public int PdfOut(String file, String option="")
        {
            return(wfrPdf.PdfOut(file,option));
        }
        
        // 印刷結果画像取得
        public Byte[] GetPdfImage(String option="")
        {
            // The COM result is cast to Byte[], so a result of any other type throws
            // InvalidCastException here.
            return((Byte[])wfrPdf.GetPdfImage(option));
        }
        
        // 挿入ページ
        public int AddPage(int width, int height, String orient="", int margin_left=0, int margin_top=0, int margin_right=0, int margin_bottom=0)
        {
            // With only width and height given, orient is an empty string and all four margins are
            // 0.
            return(wfrPdf.AddPage(width,height,orient,margin_left,margin_top,margin_right,margin_bottom));
        }
        
        // 書式定義
        public int AddStyle(String style_name, String property)
        {
            return(wfrPdf.AddStyle(style_name,property));
        }
        
        // 項目挿入
        public int AddItem(String type_name, int x1, int y1, int x2, int y2, String style_name, String property, String value="")
        {
            return(wfrPdf.AddItem(type_name,x1,y1,x2,y2,style_name,property,value));
        }
        
        // テンプレートファイル読込
        public int LoadTemplate(String file_name)
        {
            return(wfrPdf.LoadTemplate(file_name));
        }
        
        // 一時ファイル作成
        public String GetUniqueFileName(String dir, String fname, String ext)
        {
            return(wfrPdf.GetUniqueFileName(dir,fname,ext));
        }
        
        // 項目挿入２
        public int AddItemEx(String type_name, int base_item_id, int x1, int y1, int x2, int y2, String style_name, String property, String value="")
        {
            // Same as AddItem but with the extra base_item_id, which sits just before the
            // coordinates.
            return(wfrPdf.AddItemEx(type_name,base_item_id,x1,y1,x2,y2,style_name,property,value));
        }
   }
}
