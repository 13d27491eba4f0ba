using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace FireFormInterfaces
{
    /// <summary>
    /// A print layout: fills its template with the forms it can print.
    /// </summary>
    public interface IPrint
    {
        Stream PrintToPDF(List<object> forms, PrintParameters parameters);

        void Print(List<object> forms, PrintParameters parameters);
    }

    public class PrintParameters
    {
        public enum FormKindEnum
        {
            Original,
            Printable,
            IRSOnlineForm
        }

        public enum PrintTypeEnum
        {
            Copy,
            SSA_2881
        }

        public FormKindEnum FormKind { get; set; }

        public PrintTypeEnum PrintType { get; set; }

        public bool IsDraft { get; set; }

        /// <summary>
        /// Fields added to every page besides the forms' own.
        /// </summary>
        public List<FieldData> DefaultData { get; set; } = new List<FieldData>();

        /// <summary>
        /// In points: moves the printed page right (X) and down (Y) to meet pre-printed stock.
        /// </summary>
        public PointF PrePrintedOffset { get; set; }

        /// <summary>
        /// In points, added to the printed width and height.
        /// </summary>
        public SizeF PrePrintedSizeOffset { get; set; }
    }
}
