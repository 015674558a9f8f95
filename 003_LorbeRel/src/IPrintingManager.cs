/*
 * Prints a quantity of photos from file paths, and starts scanning into a path.
 */
using System.Collections.Generic;

namespace LorbeRel
{
	public interface IPrintingManager
    {
		void PrintPhoto (int quantity, params string[] paths);
		void PrintPhoto (int quantity, List<string> paths);
        void StartScanning(string ScanPath);
    }
}
