/*
 * Exposes a PathMapData created in the constructor through properties that read and write its
 * fields directly. Edits through a wrapper therefore change the same object that PathmapControl
 * collects through the internal PathmapData property. ID has no setter here.
 */
using DorlaTia.BlackfinCore;

namespace JaldeRix
{
    public class PathmapWrapper
    {
        /// <summary>
        /// Internal, so only this assembly reaches the wrapped object; PathmapControl reads it when
        /// combining maps.
        /// </summary>
        internal PathMapData PathmapData { get; set; }

        #region Properties

        public short Height
        {
            get { return PathmapData.Height; }
            set { PathmapData.Height = value; }
        }

        public byte ID
        {
            get { return PathmapData.ID; }
        }

        public byte InitNFmax
        {
            get { return PathmapData.InitNFmax; }
            set { PathmapData.InitNFmax = value; }
        }

        public byte[] InitNMap
        {
            get { return PathmapData.InitNMap; }
            set { PathmapData.InitNMap = value; }
        }

        public byte PathFmax
        {
            get { return PathmapData.PathFmax; }
            set { PathmapData.PathFmax = value; }
        }
        /// <summary>
        /// Cell values that PathmapControl reads row by row, Width values per row and Height rows.
        /// </summary>
        public byte[] PathMap
        {
            get { return PathmapData.PathMap; }
            set { PathmapData.PathMap = value; }
        }

        public short Width
        {
            get { return PathmapData.Width; }
            set { PathmapData.Width = value; }
        }

        public short X
        {
            get { return PathmapData.X; }
            set { PathmapData.X = value; }
        }

        public short Y
        {
            get { return PathmapData.Y; }
            set { PathmapData.Y = value; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// The wrapped object is created here, so the properties have something to forward to from
        /// the start.
        /// </summary>
        public PathmapWrapper(byte id)
        {
            PathmapData = new PathMapData(id);

        } 
        #endregion
    }
}
