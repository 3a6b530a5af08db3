namespace TelbeDor
{
    /// <summary>
    /// Common shapes found in the region file.
    /// </summary>
    public enum REG_SHAPE
    {
        /// <summary>
        /// The shape codes start at 1.
        /// </summary>
        Rectangle = 1,
        RotatedRectangle,
        Quadrilateral,
        Triangle,
        Circle,
        UserDefined,
        Complex
    }
}
