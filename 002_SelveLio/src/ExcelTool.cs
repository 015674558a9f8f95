/*
 * LoadExcel turns every sheet into an Excel table of text cells, SaveExcel writes such tables back
 * as sheets, and CreateExcel builds a one-table workbook and saves it at once. InitInstance must
 * run first, since it installs this class as ExcelHelper's _main.
 */
using System.IO;
using LorbeRel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

/// <summary>
/// Fills ExcelHelper with a workbook reader and writer (NPOI): .xls files are read and written as
/// Excel 97-2003, anything else as .xlsx. Each table is a sheet, each cell its text.
/// </summary>
public class ExcelTool : ExcelHelper, IExcelTool, IDllTool
{
    public static void InitInstance()
    {
        _main = new ExcelTool();
    }

    private ExcelTool()
    {
    }

    public Excel LoadExcel(string path)
    {
        IWorkbook workbook;
        using (var file = File.OpenRead(path))
        {
            // The workbook is read fully before the file closes, and its format is taken from the
            // file's content rather than its extension.
            workbook = WorkbookFactory.Create(file);
        }
        var formatter = new DataFormatter();
        var xls = new Excel();
        for (int i = 0; i < workbook.NumberOfSheets; i++)
        {
            var sheet = workbook.GetSheetAt(i);
            xls.AddTable(sheet.SheetName);
            var table = xls.Tables[xls.Tables.Count - 1];
            foreach (IRow row in sheet)
            {
                foreach (ICell cell in row)
                {
                    // Only rows and cells that exist in the file are visited, so blank cells
                    // produce no entry; indices are zero-based. DataFormatter gives the text as
                    // Excel displays it.
                    table.Cells.Add(new ExcelTableCell(cell.RowIndex, cell.ColumnIndex, formatter.FormatCellValue(cell)));
                }
            }
        }
        return xls;
    }

    public Excel CreateExcel(string path)
    {
        var xls = new Excel();
        // The single sheet is named after the file, so "report.xlsx" gives a sheet named "report".
        xls.AddTable(Path.GetFileNameWithoutExtension(path));
        SaveExcel(xls, path);
        return xls;
    }

    public void SaveExcel(Excel xls, string path)
    {
        IWorkbook workbook = Path.GetExtension(path).ToLowerInvariant() == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
        foreach (var table in xls.Tables)
        {
            var sheet = workbook.CreateSheet(table.TableName);
            foreach (var cell in table.Cells)
            {
                // Several cells share one row, so an existing row is reused instead of replaced.
                var row = sheet.GetRow(cell.RowIndex) ?? sheet.CreateRow(cell.RowIndex);
                row.CreateCell(cell.ColumnIndex).SetCellValue(cell.Value);
            }
        }
        using (var file = File.Create(path))
        {
            workbook.Write(file);
        }
    }
}
