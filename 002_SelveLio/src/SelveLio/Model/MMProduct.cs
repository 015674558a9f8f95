/*
 * Describes a product with its price, currency, location and website. It also holds its sizes and
 * two corner points, a mapping type, and id links to a category, frame, logo and textures. Bundle
 * and asset names are kept as strings.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;

namespace SelveLio.Model
{
    public class MMProduct : MMModel
    {
        public Int64 AssetId;

        public string Currency;

        public Single Price;

        public string Location;

        public string Website;

        public Single W;

        public Single H;

        public Single X1;

        public Single Y1;

        public Single X2;

        public Single Y2;

        /// <summary>
        /// Builds a new Vector2 on each read; for example X1 = 2 and Y1 = 3 give (2, 3).
        /// </summary>
        public Vector2 Point1 { get { return new Vector2(X1, Y1); } }

        public Vector2 Point2 { get { return new Vector2(X2, Y2); } }

        /// <summary>
        /// Kept separate from W and H.
        /// </summary>
        public Single EditedWidth;

        public Single EditedHeight;

        public string MappingType;

        public Int64 CategoryId;

        public Int64 FrameId;

        public Int64 LogoId;

        public string BundleName;

        public string AssetName;

        public Int64 DiffuseTextureId;

        public Int64 NormalTextureId;

        /// <summary>
        /// Empty deserialization hook; the loaded values are used as they are.
        /// </summary>
        [OnDeserialized]
        public void OnAfterDeserialize(StreamingContext context)
        {

        }
    }
}
