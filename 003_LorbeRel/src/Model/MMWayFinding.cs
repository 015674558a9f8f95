/*
 * Pairs a shop name with the id of a media item.
 */
namespace LorbeRel.Model
{
    public class MMWayFinding : MMModel
    {
        public string MediaId;
        public string ShopName;
    }
}
