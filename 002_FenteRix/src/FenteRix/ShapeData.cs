namespace FenteRix
{
    /// <summary>
    /// The listing of one structural entity as printed between its Entity Start and Entity End
    /// lines in the command-line log.
    /// </summary>
    public class ShapeData
    {
        private string mCompData;

        public ShapeData(string compData)
        {
            mCompData = compData;
        }

        public string CompData
        {
            get { return mCompData; }
        }
    }
}
