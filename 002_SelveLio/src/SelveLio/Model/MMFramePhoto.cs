/*
 * Gives one photo's placement rectangle, a separate crop rectangle, and a PropId reference.
 */
using System;

namespace SelveLio.Model
{
    public class MMFramePhoto
    {
        public Single X;

        public Single Y;

        public Single Width;

        public Single Height;

        public Single CropX;

        public Single CropY;

        public Single CropWidth;

        public Single CropHeight;

        public Int64 PropId;
    }
}
