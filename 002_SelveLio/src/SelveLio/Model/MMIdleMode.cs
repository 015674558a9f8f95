/*
 * An idle mode asset with a duration, exposing its inherited Id under the name AssetId.
 */
using System;
using System.Runtime.Serialization;

namespace SelveLio.Model
{
    public class MMIdleMode : MMAsset
    {
        public Single Duration;

        /// <summary>
        /// Aliases the inherited Id, so setting AssetId changes Id and the reverse.
        /// </summary>
        public Int64 AssetId { get { return Id; } set { Id = value; } }

        [OnDeserialized]
        public void OnAfterDeserialize(StreamingContext context)
        {

        }
    }
}
