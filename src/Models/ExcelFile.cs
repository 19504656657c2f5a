/*
 * Pairs a file name with a DataTable holding the sheet's rows and columns, as two settable
 * properties.
 */
using System.Data;

namespace EVMETOR.Food.Tools.Models
{
    /// <summary>
    /// Excel工作表
    /// </summary>
    public class ExcelFile
    {
        public string FileName { get; set; }

        public DataTable Data { get; set; }
    }
}
