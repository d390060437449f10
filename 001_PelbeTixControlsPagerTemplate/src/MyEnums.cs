namespace PelbeTix.Classes
{
    /// <summary>
    /// Enumerations shared by the PelbeTix controls
    /// </summary>
    public static class MyEnums
    {
        /// <summary>
        /// File formats of the grid's export panel
        /// </summary>
        public enum ExportType
        {
            HTML,
            Word,
            Excel,
            CSV,
            PDF
        }

        /// <summary>
        /// Security roles that decide which navigation icons the grid shows
        /// </summary>
        public enum SecurityRoles
        {
            None,
            Admin,
            Add,
            Edit,
            ReadOnly,
            Export,
            Delete,
            Search,
            Chart
        }
    }
}
