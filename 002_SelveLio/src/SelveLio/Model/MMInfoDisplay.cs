/*
 * A model holding only a template string, with an empty deserialization hook.
 */
using System.Runtime.Serialization;

namespace SelveLio.Model
{
    public class MMInfoDisplay : MMModel
    {
        public string Template;

        [OnDeserialized]
        public void OnAfterDeserialize(StreamingContext context)
        {

        }
    }
}
