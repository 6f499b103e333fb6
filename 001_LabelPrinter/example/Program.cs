/*
 * Command-line demo that initialises the label printer, shows its status text, prints one label
 * from the QR data, type, batch number and left margin, then closes the printer.
 */
using System;

namespace LabelPrinterExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: LabelPrinterExample <QR data> <type> <batch number> <left margin>");
                return 1;
            }
            var printer = new LabelPrinter.LabelPrinter();
            printer.Printed += (sender, e) => Console.WriteLine("Printed");
            Console.WriteLine("InitPrinter: " + printer.InitPrinter());
            Console.WriteLine(printer.PrinterStatusText());
            // int.Parse throws if the margin argument is not a whole number.
            printer.PrintLabel(args[0], args[1], args[2], int.Parse(args[3]));
            printer.ClosePrinter();
            return 0;
        }
    }
}
