/*
 * Static front that forwards workbook loading, creation and saving to the _main tool. While _main
 * is null, loading and creating return null and saving does nothing.
 */
namespace LorbeRel
{
    public class ExcelHelper
    {
        protected static IExcelTool _main;

        public static Excel LoadExcel(string path)
        {
            return _main?.LoadExcel(path);
        }

        public static Excel CreateExcel(string path)
        {
            return _main?.CreateExcel(path);
        }

        public static void SaveExcel(Excel xls, string path)
        {
            _main?.SaveExcel(xls, path);
        }
    }
}
