/*
 * Prints a small product label. It stores the three texts in fields, then calls
 * PrintDocument.Print for a fixed printer name. The PrintPage handler, attached in the
 * constructor, draws a heading and the three values in 12 pt Arial at x 10, one line every 20
 * units. Print errors are written to the console and then rethrown to the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Ride.hardware.printer.model
{
    public class LabelCommand
    {
        private PrintDocument printDocument;
        private string labelProductName;
        private string labelPrice;
        private string labelDescription;

        public LabelCommand()
        {
            printDocument = new PrintDocument();
            printDocument.PrintPage += new PrintPageEventHandler(OnPrintPage);
        }

        /// <summary>
        /// The fields must be set before Print because the page handler reads them while printing;
        /// each call on the same instance overwrites them.
        /// </summary>
        public void PrintLabel(string productName, string price, string description)
        {
            // The page handler draws the values stored below.
            labelProductName = productName;
            labelPrice = price;
            labelDescription = description;
            
            printDocument.PrinterSettings.PrinterName = "XP-58"; 
            printDocument.PrinterSettings.Copies = 1; 
            printDocument.DocumentName = "ProductLabelDpp";

            try
            {
                printDocument.Print();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            // PaperSize takes hundredths of an inch, so the page is about 1.18 by 1.57 inches; it
            // is set inside the handler for each page.
            e.PageSettings.PaperSize = new PaperSize("Custom", 118, 157);

            Graphics graphics = e.Graphics;
            Font font = new Font("Arial", 12);

            float x = 10;
            float y = 10;

            graphics.DrawString("Product Label", font, Brushes.Black, x, y);
            // y moves 20 per line, so the four lines are drawn at 10, 30, 50 and 70.
            y += 20;

            graphics.DrawString("Product Name: " + labelProductName, font, Brushes.Black, x, y);
            y += 20;

            graphics.DrawString("Price: " + labelPrice, font, Brushes.Black, x, y);
            y += 20;

            graphics.DrawString("Description: " + labelDescription, font, Brushes.Black, x, y);
        }
    }
}
