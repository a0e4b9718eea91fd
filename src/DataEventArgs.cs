using System;


namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Custom event args class for data event 
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        #region Variables

        /// <summary>
        /// Holds the integer value
        /// </summary>
        private int _data;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes new instance of DataEventArgs class
        /// </summary>
        /// <param name="data">integer for updating data</param>
        public DataEventArgs(int data)
            : base()
        {
            // The value is fixed at construction; the class exposes no setter, so handlers all see
            // the same integer.
            _data = data;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the integer value stored
        /// </summary>
        public int Value
        {
            // Returns the integer exactly as passed to the constructor, with no range check or
            // conversion.
            get { return _data; }
        }

        #endregion 

    }
}
