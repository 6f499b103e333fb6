/*
 * Wraps a native label-printer SDK, loaded by name through P/Invoke, in a WinForms user control
 * that prints a label and reports status. InitPrinter must succeed before PrintLabel will print.
 * The two share state: m_iInit holds the SetInit result and _PrinterReady gates printing, and
 * ClosePrinter resets both. PrintLabel runs a fixed sequence of native calls: reset, a raw
 * command, a centred text line, a QR code, a centred batch line, then mark positioning and a cut.
 * It raises Printed at the end. The small public wrappers call the native functions directly,
 * without checking readiness, and turn a zero return code into true.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LabelPrinter
{
    public partial class LabelPrinter : UserControl
    {
        /// <summary>
        /// Same shape as EventHandler; used only by the Printed event.
        /// </summary>
        public delegate void PrintedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised on the calling thread at the end of PrintLabel, and only if none of its native
        /// calls threw.
        /// </summary>
        public event PrintedHandler Printed;
        /// <summary>
        /// Every SDK import below resolves against this one library name, which Windows looks up by
        /// its normal DLL search when the first import is called.
        /// </summary>
        private const string dllName = "Msprintsdk.dll";
        #region DLLCall

        /// <summary>
        /// Win32 call returning the system default locale identifier as an int.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        /// <summary>
        /// With CharSet.Ansi, each StringBuilder parameter in these imports is marshalled as a
        /// string in the system ANSI code page. Each import returns an int status code that the
        /// wrappers treat as success when it is 0.
        /// </summary>
        [DllImport(dllName, EntryPoint = "SetInit", CharSet = CharSet.Ansi)]
        public static extern int SetInit();
        [DllImport(dllName, EntryPoint = "SetUsbportauto", CharSet = CharSet.Ansi)]
        public static extern int SetUsbportauto();
        [DllImport(dllName, EntryPoint = "SetClean", CharSet = CharSet.Ansi)]
        public static extern int SetClean();
        [DllImport(dllName, EntryPoint = "SetClose", CharSet = CharSet.Ansi)]
        public static extern int SetClose();
        [DllImport(dllName, EntryPoint = "SetAlignment", CharSet = CharSet.Ansi)]
        public static extern int SetAlignment(int iAlignment);
        [DllImport(dllName, EntryPoint = "SetAlignmentLeftRight", CharSet = CharSet.Ansi)]
        public static extern int SetAlignmentLeftRight(int iAlignment);
        [DllImport(dllName, EntryPoint = "SetBold", CharSet = CharSet.Ansi)]
        public static extern int SetBold(int iBold);
        [DllImport(dllName, EntryPoint = "SetCommandmode", CharSet = CharSet.Ansi)]
        public static extern int SetCommandmode(int iMode);
        [DllImport(dllName, EntryPoint = "SetLinespace", CharSet = CharSet.Ansi)]
        public static extern int SetLinespace(int iLinespace);
        [DllImport(dllName, EntryPoint = "SetPrintport", CharSet = CharSet.Ansi)]
        public static extern int SetPrintport(StringBuilder strPort,int iBaudrate);
        [DllImport(dllName, EntryPoint = "PrintString", CharSet = CharSet.Ansi)]
        public static extern int PrintString(StringBuilder strData, int iImme);
        [DllImport(dllName, EntryPoint = "PrintFeedline", CharSet = CharSet.Ansi)]
        public static extern int PrintFeedline(int iLine);
        [DllImport(dllName, EntryPoint = "PrintSelfcheck", CharSet = CharSet.Ansi)]
        public static extern int PrintSelfcheck();
        [DllImport(dllName, EntryPoint = "GetStatus", CharSet = CharSet.Ansi)]
        public static extern int GetStatus();
        [DllImport(dllName, EntryPoint = "GetStatusspecial", CharSet = CharSet.Ansi)]
        public static extern int GetStatusspecial();
        [DllImport(dllName, EntryPoint = "PrintCutpaper", CharSet = CharSet.Ansi)]
        public static extern int PrintCutpaper(int iMode);
        [DllImport(dllName, EntryPoint = "SetSizetext", CharSet = CharSet.Ansi)]
        public static extern int SetSizetext(int iHeight, int iWidth);
        [DllImport(dllName, EntryPoint = "SetSizechinese", CharSet = CharSet.Ansi)]
        public static extern int SetSizechinese(int iHeight, int iWidth, int iUnderline, int iChinesetype);
        [DllImport(dllName, EntryPoint = "SetItalic", CharSet = CharSet.Ansi)]
        public static extern int SetItalic(int iItalic);
        [DllImport(dllName, EntryPoint = "PrintDiskbmpfile", CharSet = CharSet.Ansi)]
        public static extern int PrintDiskbmpfile(StringBuilder strData);
        [DllImport(dllName, EntryPoint = "PrintDiskimgfile", CharSet = CharSet.Ansi)]
        public static extern int PrintDiskimgfile(StringBuilder strData);
        [DllImport(dllName, EntryPoint = "PrintQrcode", CharSet = CharSet.Ansi)]
        public static extern int PrintQrcode(StringBuilder strData, int iLmargin, int iMside, int iRound);

        [DllImport(dllName, EntryPoint = "PrintRemainQR", CharSet = CharSet.Ansi)]
        public static extern int PrintRemainQR();
        [DllImport(dllName, EntryPoint = "SetLeftmargin", CharSet = CharSet.Ansi)]
        public static extern int SetLeftmargin(int iLmargin);
        [DllImport(dllName, EntryPoint = "GetProductinformation", CharSet = CharSet.Ansi)]
        public static extern int GetProductinformation(int Fstype, Byte[] FIDdata, int iFidlen);
        [DllImport(dllName, EntryPoint = "PrintTransmit", CharSet = CharSet.Ansi)]
        public static extern int PrintTransmit(Byte[] strCmd, int iLength);
        
        /// <summary>
        /// Sends a command buffer and receives a reply into bRecv, with both lengths given
        /// explicitly.
        /// </summary>
        [DllImport(dllName, EntryPoint = "GetTransmit", CharSet = CharSet.Ansi)]
        public static extern int GetTransmit(Byte[] strCmd, int iLength, Byte[] bRecv, int iRelen);
        [DllImport(dllName, EntryPoint = "PrintFeedDot", CharSet = CharSet.Ansi)]
        public static extern int PrintFeedDot(int Lnumber);
        

        [DllImport(dllName, EntryPoint = "PrintChargeRow", CharSet = CharSet.Ansi)]
        public static extern int PrintChargeRow();
        [DllImport(dllName, EntryPoint = "SetSpacechar", CharSet = CharSet.Ansi)]
        public static extern int SetSpacechar(int iSpace);
        [DllImport(dllName, EntryPoint = "SetSizechar", CharSet = CharSet.Ansi)]
        public static extern int SetSizechar(int iHeight, int iWidth, int iUnderline, int iAsciitype);
        [DllImport(dllName, EntryPoint = "SetRotate", CharSet = CharSet.Ansi)]
        public static extern int SetRotate(int iRotate);
        [DllImport(dllName, EntryPoint = "SetDirection", CharSet = CharSet.Ansi)]
        public static extern int SetDirection(int iDirection);
        [DllImport(dllName, EntryPoint = "SetWhitemodel", CharSet = CharSet.Ansi)]
        public static extern int SetWhitemodel(int iWhite);
        [DllImport(dllName, EntryPoint = "SetUnderline", CharSet = CharSet.Ansi)]
        public static extern int SetUnderline(int underline);

        [DllImport(dllName, EntryPoint = "PrintNextHT", CharSet = CharSet.Ansi)]
        public static extern int PrintNextHT();
        [DllImport(dllName, EntryPoint = "SetHTseat", CharSet = CharSet.Ansi)]
        public static extern int SetHTseat(Byte[] bHTseat,int iLength);

        [DllImport(dllName, EntryPoint = "SetCodepage", CharSet = CharSet.Ansi)]
        public static extern int SetCodepage(int country,int CPnumber);
        [DllImport(dllName, EntryPoint = "Print1Dbar", CharSet = CharSet.Ansi)]
        public static extern int Print1Dbar(int iWidth, int iHeight, int iHrisize, int iHriseat, int iCodetype, StringBuilder strData);
        [DllImport(dllName, EntryPoint = "SetPagemode", CharSet = CharSet.Ansi)]
        public static extern int SetPagemode(int iMode,int Xrange,int Yrange);
        [DllImport(dllName, EntryPoint = "SetPagestartposition", CharSet = CharSet.Ansi)]
        public static extern int SetPagestartposition(int Xdot,int Ydot);
        [DllImport(dllName, EntryPoint = "SetPagedirection", CharSet = CharSet.Ansi)]
        public static extern int SetPagedirection(int iDirection);
        [DllImport(dllName, EntryPoint = "PrintPagedata", CharSet = CharSet.Ansi)]
        public static extern int PrintPagedata();

        [DllImport(dllName, EntryPoint = "SetReadZKmode", CharSet = CharSet.Ansi)]
        public static extern int SetReadZKmode(int mode);
        [DllImport(dllName, EntryPoint = "SetNvbmp", CharSet = CharSet.Ansi)]
        public static extern int SetNvbmp(int iNums, StringBuilder strPath);
        [DllImport(dllName, EntryPoint = "PrintNvbmp", CharSet = CharSet.Ansi)]
        public static extern int PrintNvbmp(int iNvindex, int iMode);

        [DllImport(dllName, EntryPoint = "SetPrintIDorName", CharSet = CharSet.Ansi)]
        public static extern int SetPrintIDorName(StringBuilder strIDorNAME);
        [DllImport(dllName, EntryPoint = "GetPrintIDorName", CharSet = CharSet.Ansi)]
        public static extern int GetPrintIDorName(StringBuilder strIDorNAME);

        [DllImport(dllName, EntryPoint = "PrintMarkcutpaper", CharSet = CharSet.Ansi)]
        public static extern int PrintMarkcutpaper(int iMode);

        [DllImport(dllName, EntryPoint = "SetTraceLog", CharSet = CharSet.Ansi)]
        public static extern int SetTraceLog(int iLog);
        [DllImport(dllName, EntryPoint = "PrintPdf417", CharSet = CharSet.Ansi)]
        public static extern int PrintPdf417(int iDotwidth, int iDotheight, int iDatarows, int iDatacolumns, StringBuilder strData);
        [DllImport(dllName, EntryPoint = "SetRotation_Intomode", CharSet = CharSet.Ansi)]
        public static extern int SetRotation_Intomode();
        [DllImport(dllName, EntryPoint = "SetRotation_Leftspace", CharSet = CharSet.Ansi)]
        public static extern int SetRotation_Leftspace(int iLeftspace);
        [DllImport(dllName, EntryPoint = "PrintRotation_Sendcode", CharSet = CharSet.Ansi)]
        public static extern int PrintRotation_Sendcode(int leftspace, int  iWidth, int  iHeight, int  iCodetype, StringBuilder strData);
        [DllImport(dllName, EntryPoint = "PrintRotation_Sendtext", CharSet = CharSet.Ansi)]
        public static extern int PrintRotation_Sendtext(StringBuilder strData, int iImme);
        [DllImport(dllName, EntryPoint = "PrintRotation_Changeline", CharSet = CharSet.Ansi)]
        public static extern int PrintRotation_Changeline();

        [DllImport(dllName, EntryPoint = "PrintRotation_Data", CharSet = CharSet.Ansi)]
        public static extern int PrintRotation_Data();

        [DllImport(dllName, EntryPoint = "PrintPDF_CCCB", CharSet = CharSet.Ansi)]
        public static extern int PrintPDF_CCCB(StringBuilder strData);
        [DllImport(dllName, EntryPoint = "PrintDataMatrix", CharSet = CharSet.Ansi)]
        public static extern int PrintDataMatrix(StringBuilder strData, int iSize);
        [DllImport(dllName, EntryPoint = "PrintMarkpositioncut", CharSet = CharSet.Ansi)]
        public static extern int PrintMarkpositioncut();

        #endregion DLLCall


        /// <summary>
        /// Holds the last SetInit result: -1 before any attempt or after ClosePrinter, and 0 once
        /// initialisation has succeeded.
        /// </summary>
        private int m_iInit = -1;
        private StringBuilder m_sbData = new StringBuilder("");

        /// <summary>
        /// InitializeComponent comes from the designer part and only sets the control's name, size
        /// and scaling; it does not touch the printer.
        /// </summary>
        public LabelPrinter()
        {
            InitializeComponent();
        }

        public bool InitPrinter()
        {            
            // Cleared first so that a failed or throwing attempt leaves the control marked not
            // ready.
            _PrinterReady = false;
            try
            {
                // SetInit is called only when no earlier call succeeded, so repeated InitPrinter
                // calls after success do not reinitialise the device.
                if (m_iInit != 0)
                {
                    // Its return value is not checked; success is judged only by the SetInit
                    // result that follows.
                    SetUsbportauto();
                    m_iInit = SetInit();
                    if (m_iInit == 0)
                    {
                        _PrinterReady = true;
                        return true;
                    }
                    else
                        return false;
                }//if(m_iInit != 0)
                else
                {
                    // Already initialised: the printer stays ready without a new SetInit.
                    _PrinterReady = true;
                    return true;
                }
            }
            catch
            {
                // Any exception, for example when the native library cannot be loaded, gives false
                // and leaves _PrinterReady false.
                return false;
            }
        }

        public bool ClosePrinter()
        {
            // After closing, printing is refused and the next InitPrinter initialises again.
            _PrinterReady = false;
            m_iInit = -1;
            // True only when SetClose returns 0. The ready flag and init code are already reset
            // even if the close fails or throws.
            return SetClose()==0;
        }

        /// <summary>
        /// Prints one label: type text, QR code and batch number, each horizontally centred on a
        /// 454-dot width, then positions and cuts the paper. The leftMargin argument is divided by
        /// 100 and used as a minimum margin for the batch line only.
        /// </summary>
        public void PrintLabel(string QRCode, string type, string batchNo, int leftMargin)
        {
            if (!_PrinterReady)
            {
                // When not ready, the method only writes to the console and returns; no exception
                // is thrown and Printed is not raised.
                Console.WriteLine("ERROR - PRINTER NOT READY, cannot print label.");
                return;
            }
            int leftmargin = 0;
            // Clears the SDK's formatting state before this label's commands are sent.
            SetClean();
            // A three-byte raw command sent as-is through PrintTransmit before anything is
            // printed.
            byte[] bCode = new byte[3];
            bCode[0] = 0x1B;
            bCode[1] = 0x4B;
            bCode[2] = 0x40;
            try
            {
                PrintTransmit(bCode, 3);
                PrintFeedDot(18);

                //TYPE
                leftmargin = (int)((454 - (type.Length * 1.5 * 8.2)) / 2);
                SetLeftmargin(leftmargin);
                SetSizetext(1, 1);
                PrintString(new StringBuilder(type), 0);

                //QRCode
                PrintQrcode(new StringBuilder(QRCode), 18, 5, 1);
                PrintFeedDot(10);
                // Same centring with 8.25 per character. For a 10-character batch: 10 × 12.375 =
                // 123.75, (454 − 123.75) / 2 = 165.125, giving 165.
                leftmargin = (int)((454 - (batchNo.Length * 1.5 * 8.25)) / 2);
                // Integer division: a leftMargin of 20000 gives a floor of 200, so 165 becomes
                // 200. A leftMargin below 100 gives a floor of 0.
                if (leftmargin < leftMargin / 100)
                {
                    leftmargin = leftMargin / 100;
                }
                SetLeftmargin(leftmargin);
                // Set after the left margin, so alignment applies only to the batch line and any
                // later output.
                SetAlignment(1);

                //Batch no
                PrintString(new StringBuilder(batchNo), 0);

                // Mark positioning runs before the cut so the cut lands at the mark position.
                PrintMarkpositioncut();
                PrintCutpaper(1);

                // The int return codes of the native calls are not inspected, so the event fires
                // whenever no call threw.
                if (Printed != null)
                    Printed(this, EventArgs.Empty);                
            }
            catch
            {
                // Any exception from the sequence ends the label at that point, shows a modal box
                // and skips Printed.
                MessageBox.Show("Fail to print");
            }
        }

        public bool SetCountryCodePage()
        {
            // Passes 0 for both country and code-page number; true only when the SDK returns 0.
            return SetCodepage(0, 0) == 0;
        }

        public bool PrintString(string data)
        {
            // Sends the text with iImme set to 0, as PrintLabel does.
            return PrintString(new StringBuilder(data), 0) == 0;
        }

        public bool CutPaper(int mode)
        {
            // The mode value is passed through unchanged to PrintCutpaper.
            return PrintCutpaper(mode) == 0;
        }

        public bool LineFeed()
        {
            return PrintChargeRow() == 0;
        }

        /// <summary>
        /// Converts millimetres to dots at 0.125 mm per dot, so 2.5 mm feeds 20 dots. Math.Round
        /// with 0 digits rounds halves to even, so 0.0625 mm (0.5 dot) feeds 0.
        /// </summary>
        public bool LineFeed(float mm)
        {
            return PrintFeedDot((int)Math.Round(mm / 0.125,0)) == 0;
        }

        /// <summary>
        /// Set only by a successful InitPrinter and cleared by InitPrinter's start and by
        /// ClosePrinter; only PrintLabel checks it.
        /// </summary>
        private bool _PrinterReady = false;

        /// <summary>
        /// Determines if the printer is ready. Only has effect after the InitPrinter() method has been called.
        /// </summary>
        public bool PrinterReady
        {
            // Read-only from outside, so readiness can change only through InitPrinter and
            // ClosePrinter.
            get { return _PrinterReady; }
        }

        public bool SetLeftMargin(float mm)
        {
            //8 dot/mm
            return SetLeftmargin((int)Math.Round(mm / 0.125,0)) == 0;
        }

        public bool PrintQRCode(string data, float leftMargin, int size)
        {
            // The margin uses the same mm-to-dot rounding as SetLeftMargin, so 2 mm gives 16 dots.
            // size goes to iMside and iRound is 0.
            return PrintQrcode(new StringBuilder(data), (int)Math.Round(leftMargin / 0.125,0), size, 0) == 0;
        }

        /// <summary>
        /// Gets the printer status as an integer code
        /// </summary>
        /// <returns></returns>
        public int PrinterStatus()
        {


            // Returns the raw SDK code. Unlike PrinterStatusText, nothing is caught here, so a
            // failure to load the native library reaches the caller.
            return GetStatus();
        }

        /// <summary>
        /// Gets a friendly string of the printer status. Used for debugging
        /// </summary>
        /// <returns>String</returns>
        public string PrinterStatusText()
        {
            try {
                // Codes 0 to 8 map to fixed messages. Any other value, including a negative one,
                // gives "Unknown error".
                switch (GetStatus())
                {
                    case 0: return "Printer is ready";
                    case 1: return "Printer is offline";
                    case 2: return "Printer called unmatched library";
                    case 3: return "Printer head is opened";
                    case 4: return "Cutter is not reset";
                    case 5: return "Printer head temp is abnormal";
                    case 6: return "Printer is ready";
                    case 7: return "Paper out";
                    case 8: return "Paper is low";
                    default: return "Unknown error";
                }
            }
            catch (Exception ex)
            {
                // Decides the message only by whether the exception text mentions the library
                // name. Any other exception's message is returned with an "Error: " prefix.
                if (ex.Message.Contains(dllName))
                {
                    return "Driver error - Msprintsdk.dll missing";
                }
                else
                {
                    return "Error: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Determines if the printer reports that paper is low.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool PaperLow()
        {
            // True only for code 8. Because it goes through PrinterStatus, exceptions from
            // GetStatus propagate.
            return PrinterStatus() == 8;
        }
    }

    /// <summary>
    /// Names the integer status codes 0 to 7, so a raw status int can be cast to this type.
    /// </summary>
    public enum PrinterStatuses : int
    {
        PrinterReady                = 0,
        PrinterOffline              = 1,
        UnmatchedLibrary            = 2,
        PrinterHeadOpen             = 3,
        CutterNotReset              = 4,
        PrinterHeadTempAbnormal     = 5,
        PaperOut                    = 6,
        PaperLow                    = 7
    }

}
