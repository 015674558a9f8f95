namespace SelveLio.Model
{
    /// <summary>
    /// A model that stands for an uploaded asset; its Id is the asset's id.
    /// </summary>
    public class MMAsset : MMModel
    {
    }
}
