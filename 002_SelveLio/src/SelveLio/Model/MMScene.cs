/*
 * Pairs a product with its frame; GenerateModels has an empty body.
 */
using UnityEngine;

namespace SelveLio.Model
{
    public class MMScene : MMModel
    {
        public MMProduct Product;

        public MMFrame Frame;

        public void GenerateModels()
        {
        }
    }
}
