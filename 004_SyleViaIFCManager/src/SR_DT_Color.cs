namespace SyleVia.IFCManager
{
    /// <summary>
    /// Data Transfer class holds the RGB color values
    /// </summary>
    public class SR_DT_Color
    {
        /// <summary>
        /// Color name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Red component
        /// </summary>
        public byte R { get; set; }
        /// <summary>
        /// Green component
        /// </summary>
        public byte G { get; set; }
        /// <summary>
        /// Blue component
        /// </summary>
        public byte B { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SR_DT_Color() { }
        /// <summary>
        /// A constructor that accepts RGB values
        /// </summary>
        /// <param name="r"> Red component. Value should be between 0 and 255 </param>
        /// <param name="g"> Greeen component. Value should be between 0 and 255 </param>
        /// <param name="b"> Blue component. Value should be between 0 and 255 </param>
        public SR_DT_Color(byte r, byte g, byte b)
        {
            // The byte type already limits each component to 0..255, so no range check is needed
            // here.
            R = r;
            G = g;
            B = b;
        }
    }
}
