/*
 * Printing settings with a maximum print count of zero by default, and enabled.
 */
namespace LorbeRel.Model
{
    public class MMPrinting : MMModel
    {
        public int MaximumPrintNumber = 0;

        public MMPrinting()
        {
            Enabled = true;
        }
    }
}
