/*
 * Checks that the label printer's calls reach the driver in the expected order, that printing is
 * refused when the printer is not ready, and that status codes map to text. xUnit builds a fresh
 * instance for each test, so every test gets its own output file and printer.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    // Runs the real control against the driver stand-in (stubs/Msprintsdk), which writes each
    // driver call as a line to the file named by MSPRINTSDK_OUT.
    public class LabelPrinterTests : IDisposable
    {
        /// <summary>
        /// Each test's driver output goes to its own temporary file, which Dispose deletes.
        /// </summary>
        private readonly string paper = Path.GetTempFileName();
        private readonly LabelPrinter.LabelPrinter printer = new LabelPrinter.LabelPrinter();

        public LabelPrinterTests()
        {
            Environment.SetEnvironmentVariable("MSPRINTSDK_OUT", paper);
            // Clearing the status variable keeps a status set by an earlier test from leaking into
            // this one.
            Environment.SetEnvironmentVariable("MSPRINTSDK_STATUS", null);
        }

        public void Dispose()
        {
            printer.Dispose();
            File.Delete(paper);
        }

        private string[] Paper()
        {
            return File.ReadAllLines(paper);
        }

        [Fact]
        public void InitAndCloseAndInitAgain()
        {
            Assert.True(printer.InitPrinter());
            Assert.True(printer.InitPrinter());
            Assert.True(printer.PrinterReady);
            Assert.True(printer.ClosePrinter());
            Assert.False(printer.PrinterReady);
            Assert.True(printer.InitPrinter());
            // A second InitPrinter while already ready adds no driver calls, and ClosePrinter
            // clears PrinterReady.
            Assert.Equal(new[] { "SetUsbportauto", "SetInit", "SetClose", "SetUsbportauto", "SetInit" }, Paper());
        }

        [Fact]
        public void InitFailsWhileOfflineAndSucceedsOnceBack()
        {
            // With status 1 (offline) set, InitPrinter returns false.
            Environment.SetEnvironmentVariable("MSPRINTSDK_STATUS", "1");
            Assert.False(printer.InitPrinter());
            Assert.False(printer.PrinterReady);
            Environment.SetEnvironmentVariable("MSPRINTSDK_STATUS", "0");
            Assert.True(printer.InitPrinter());
            Assert.True(printer.PrinterReady);
        }

        [Fact]
        public void PrintLabelPrintsTypeQrCodeAndCentredBatchThenRaisesPrinted()
        {
            int printed = 0;
            printer.Printed += (sender, e) => printed++;
            printer.InitPrinter();
            // Emptying the file drops the init calls, so only the label's calls are compared.
            File.WriteAllText(paper, "");
            printer.PrintLabel("QR-123", "TYPE-A", "B2026-0001", 0);
            // With left margin 0 the type line goes out at margin 190 and the batch line at 165,
            // and the label ends with a mark-position cut and a paper cut.
            Assert.Equal(new[] {
                "SetClean", "PrintTransmit 1B4B40 3", "PrintFeedDot 18",
                "SetLeftmargin 190", "SetSizetext 1 1", "PrintString TYPE-A 0",
                "PrintQrcode QR-123 18 5 1", "PrintFeedDot 10",
                "SetLeftmargin 165", "SetAlignment 1", "PrintString B2026-0001 0",
                "PrintMarkpositioncut", "PrintCutpaper 1" }, Paper());
            Assert.Equal(1, printed);
        }

        [Fact]
        public void PrintLabelUsesLeftMarginFloorWhenLargerThanCentredMargin()
        {
            printer.InitPrinter();
            // A left margin of 20000 yields SetLeftmargin 200 and no 165, the case the test name
            // calls the margin floor.
            printer.PrintLabel("QR", "T", "B2026-0001", 20000);
            Assert.Contains("SetLeftmargin 200", Paper());
            Assert.DoesNotContain("SetLeftmargin 165", Paper());
        }

        [Fact]
        public void PrintLabelBeforeInitSendsNothingAndRaisesNoPrinted()
        {
            int printed = 0;
            printer.Printed += (sender, e) => printed++;
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            // Console output is captured and restored in finally, so a throw cannot leave Console
            // redirected.
            try { printer.PrintLabel("QR", "T", "B", 0); }
            finally { Console.SetOut(stdout); }
            Assert.Contains("PRINTER NOT READY", console.ToString());
            Assert.Empty(Paper());
            Assert.Equal(0, printed);
        }

        [Fact]
        public void FreeFormPrintingConvertsMillimetresToDots()
        {
            // These calls work without InitPrinter.
            Assert.True(printer.SetCountryCodePage());
            Assert.True(printer.SetLeftMargin(2.5f));
            Assert.True(printer.PrintString("hello"));
            Assert.True(printer.PrintQRCode("data", 1.5f, 4));
            Assert.True(printer.LineFeed());
            Assert.True(printer.LineFeed(2.5f));
            Assert.True(printer.CutPaper(0));
            // The expected values are eight dots per millimetre: 2.5 mm gives 20 dots and 1.5 mm
            // gives 12.
            Assert.Equal(new[] {
                "SetCodepage 0 0", "SetLeftmargin 20", "PrintString hello 0",
                "PrintQrcode data 12 4 0", "PrintChargeRow", "PrintFeedDot 20",
                "PrintCutpaper 0" }, Paper());
        }

        [Fact]
        public void StatusFollowsTheDriverCode()
        {
            Assert.Equal(0, printer.PrinterStatus());
            Assert.Equal("Printer is ready", printer.PrinterStatusText());
            Assert.False(printer.PaperLow());

            // Status 8 maps to paper low, which PaperLow reports as true.
            Environment.SetEnvironmentVariable("MSPRINTSDK_STATUS", "8");
            Assert.Equal(8, printer.PrinterStatus());
            Assert.Equal("Paper is low", printer.PrinterStatusText());
            Assert.True(printer.PaperLow());

            Environment.SetEnvironmentVariable("MSPRINTSDK_STATUS", "1");
            Assert.Equal("Printer is offline", printer.PrinterStatusText());
            // While offline, PrintString returns false and writes nothing.
            Assert.False(printer.PrintString("lost"));
            Assert.Empty(Paper());
        }
    }
}
