using System;
using System.Data;

namespace PelbeTix.Classes
{
    /// <summary>
    /// What the grid keeps in view state between postbacks
    /// </summary>
    [Serializable]
    public class CustomGridViewProperties
    {
        /// <summary>
        /// The table that the page bound, before any filter
        /// </summary>
        public DataTable GridViewTable { get; set; }
    }
}
