/*
 * Describes a frame tied to an asset, placed at X and Y with a width and height. It also carries a
 * background removal switch and the photos placed inside it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelveLio.Model
{
    public class MMFrame : MMModel
    {
        public Int64 Id;

        public Int64 AssetId;

        public Single X;

        public Single Y;

        public Single Width;

        public Single Height;

        public Boolean BackgroundRemoval;

        public List<MMFramePhoto> Photos;

        /// <summary>
        /// Deserialization hook with an empty body, so nothing is adjusted after loading.
        /// </summary>
        [OnDeserialized]
        public void OnAfterDeserialize(StreamingContext context)
        {

        }
    }
}
