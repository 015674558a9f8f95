/*
 * Base model with an Id and an Enabled flag that converts to bool as a null check.
 */
using System;

namespace SelveLio.Model
{
    public class MMModel
    {
        public Int64 Id;

        public Boolean Enabled
        {
            get; set;
        }

        /// <summary>
        /// Lets `if (model)` stand for a null test; it ignores Enabled.
        /// </summary>
        public static implicit operator Boolean(MMModel exists)
        {
            return exists != null;
        }
    }
}
