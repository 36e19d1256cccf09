namespace SyleVia.IFCManager
{
    /// <summary>
    /// Represents a location in 3D space.
    /// </summary>
    public class SR_Point3D
    {
        /// <summary>
        /// Gets or sets the x-coordinates of the point.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinates of the point.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the z-coordinates of the point.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public SR_Point3D()
        {

        }

        /// <summary>
        /// Returns a string that represents the current object in point.
        /// </summary>
        /// <returns>Returns string of current object in point</returns>
        public string ToP3DString()
        {

            // Rounds to at most three decimals and drops trailing zeros, so 1.23456 prints as
            // 1.235 and 2.0 as 2. The current culture picks the decimal separator.
            return string.Format("Point3D (x={0:0.###}, y={1:0.###}, z={2:0.###})", X, Y, Z);

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SR_Point3D"/> class.
        /// </summary>
        /// <param name="x">The x-coordinate.</param>
        /// <param name="y">The y-coordinate.</param>
        /// <param name="z">The z-coordinate.</param>
        public SR_Point3D(double x, double y, double z)
        {

            // Coordinates are stored as given, with no checks; NaN or infinity are kept.
            this.X = x;
            this.Y = y;
            this.Z = z;

        }
    }
}
