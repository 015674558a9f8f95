/*
 * Base model with an Id that starts empty, a virtual Enabled flag that starts true, and a null
 * test through bool.
 */
namespace LorbeRel.Model
{
    public class MMModel
    {
        public static implicit operator bool(MMModel exists)
        {
            return exists != null;
        }
        public string Id = string.Empty;
        public virtual bool Enabled { get; set; } = true;
    }
}
