namespace SyleVia.IFCManager
{
    /// <summary>
    /// Represents a vector in 3D space.
    /// </summary>
    public class SR_Vector3D
    {
        /// <summary>
        /// Gets or sets the x-coordinates of the vector.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinates of the vector.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the z-coordinates of the vector.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public SR_Vector3D()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SR_Vector3D"/> class.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        public SR_Vector3D(double x, double y, double z)
        {

            // The vector is stored as given, not normalized. A zero-length vector is accepted.
            this.X = x;
            this.Y = y;
            this.Z = z;

        }

        /// <summary>
        /// Returns a string that represents the current object in vector.
        /// </summary>
        /// <returns>Returns string of current object in vector</returns>
        public string ToV3DString()
        {

            // Uses the same format as points: 0.5 prints as 0.5 and 1.0 as 1, in the current
            // culture.
            return string.Format("Vector3D (x={0:0.###}, y={1:0.###}, z={2:0.###})", X, Y, Z);

        }


    }
}
