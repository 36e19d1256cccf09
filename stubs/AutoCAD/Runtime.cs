// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime and Autodesk.AutoCAD.Colors).
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("accoreconsole")]
[assembly: InternalsVisibleTo("SyleVia.Tests")]

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        internal string GlobalName { get; private set; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0
    }

    /// <summary>The host's exception; the message is the AutoCAD error status name (e.g. eWasErased).</summary>
    public class Exception : System.Exception
    {
        internal Exception(string status) : base(status) { }
    }

    public class DisposableWrapper : IDisposable
    {
        internal DisposableWrapper() { }
        /// <summary>
        /// Dispose does nothing in this stub, whereas AutoCAD's DisposableWrapper releases the
        /// unmanaged object it wraps.
        /// </summary>
        public void Dispose() { }
    }

    public class RXObject : DisposableWrapper
    {
        internal RXObject() { }
        internal virtual string RxName { get { return "AcRxObject"; } }
        public RXClass GetRXClass() { return new RXClass(RxName); }
    }

    public class RXClass : RXObject
    {
        private string m_name;
        internal RXClass(string name) { m_name = name; }
        public string Name { get { return m_name; } }
        internal override string RxName { get { return "AcRxClass"; } }
    }

    public class Dictionary : RXObject
    {
        internal Dictionary() { }
        /// <summary>
        /// Any key gives a new RXClass named after that key in this stub, so every class name is
        /// found; AutoCAD's class dictionary gives null for a key it does not hold.
        /// </summary>
        public RXObject At(string key) { return new RXClass(key); }
    }

    public static class SystemObjects
    {
        public static Dictionary ClassDictionary { get { return new Dictionary(); } }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci = 195
    }

    /// <summary>An AutoCAD Color Index colour (256 = ByLayer, 0 = ByBlock).</summary>
    public class Color
    {
        private static readonly string[] s_names = { "", "red", "yellow", "green", "cyan", "blue", "magenta", "white" };
        private short m_index;
        private Color(short index) { m_index = index; }
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) { return new Color(colorIndex); }
        public short ColorIndex { get { return m_index; } }
        public bool IsByLayer { get { return m_index == 256; } }
        public string ColorName { get { return m_index > 0 && m_index < 8 ? s_names[m_index] : ""; } }
        /// <summary>The RGB value of the ACI colour.</summary>
        public System.Drawing.Color ColorValue
        {
            get
            {
                int i = m_index;
                int[] basic = { 0, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
                if (i <= 0 || i > 255) return System.Drawing.Color.FromArgb(255, 255, 255);
                if (i < 10) return System.Drawing.Color.FromArgb(basic[i] >> 16, (basic[i] >> 8) & 255, basic[i] & 255);
                if (i >= 250)
                {
                    int g = new[] { 51, 91, 132, 173, 214, 255 }[i - 250];
                    return System.Drawing.Color.FromArgb(g, g, g);
                }
                double h = (i / 10 - 1) * 15.0, v = new[] { 1.0, 0.8, 0.6, 0.5, 0.3 }[(i % 10) / 2];
                double[] c = new double[3];
                for (int k = 0; k < 3; k++)
                {
                    double hk = ((h - k * 120) % 360 + 360) % 360;
                    double d = Math.Min(hk, 360 - hk);
                    c[k] = d <= 60 ? 1 : d >= 120 ? 0 : (120 - d) / 60;
                    if (i % 2 == 1) c[k] = c[k] + (1 - c[k]) * 0.5;
                }
                return System.Drawing.Color.FromArgb((int)(c[0] * v * 255), (int)(c[1] * v * 255), (int)(c[2] * v * 255));
            }
        }
    }
}
