/*
 * Loads, creates and saves Excel workbooks, each addressed by a file path.
 */
namespace LorbeRel
{
	public interface  IExcelTool
	{
		Excel LoadExcel(string path);

		Excel CreateExcel(string path);

		void SaveExcel(Excel xls, string path);
	}
}
