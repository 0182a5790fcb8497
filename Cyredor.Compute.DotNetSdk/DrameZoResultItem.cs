namespace Cyredor.Compute.DotNetSdk
{
    /// <summary>
    /// Stores results of a <see cref="DrameZoResult.DrameZoResultItems"/>. 
    /// </summary>
    public class DrameZoResultItem
    {
        /// <summary>
        /// The actual value
        /// </summary>
        public virtual object Value { get; set; }
        /// <summary>
        /// Attribute with which to do reflection on.
        /// </summary>
        public virtual string Symbol { get; set; }
        /// <summary>
        /// Attribute with which to do reflection on.
        /// </summary>
        public virtual string Description { get; set; }
        /// <summary>
        /// Creates an empty <see cref="DrameZoResultItem"/>.
        /// </summary>
        public DrameZoResultItem() { }

    }
}
