/*
 * Holds a settable string key and a settable default string value.
 */
namespace LorbeRel
{
    public interface ILocal
    {
		string Key { get; set; }
		string DefaultValue { get; set; }
    }
}
