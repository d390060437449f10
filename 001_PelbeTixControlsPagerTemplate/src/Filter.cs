using System;

namespace PelbeTix.Classes
{
    /// <summary>
    /// A search filter of the grid's filter window, and the choices of its chart window
    /// </summary>
    [Serializable]
    public class Filter
    {
        /// <summary>
        /// How a column's text is compared with the filter value
        /// </summary>
        public enum Evaluator
        {
            Equal_To,
            Not_Equal_To,
            Contains,
            Starts_With,
            Ends_With,
            Greater_Than,
            Less_Than
        }

        /// <summary>
        /// How a filter joins the next one
        /// </summary>
        public enum Operator
        {
            And,
            Or
        }

        /// <summary>
        /// What a chart shows of its value column
        /// </summary>
        public enum Operation
        {
            COUNT,
            SUM,
            AVERAGE
        }

        /// <summary>
        /// Chart types that ShowDataChart draws
        /// </summary>
        public enum ChartType
        {
            Line,
            Bar,
            Radar,
            Pie,
            Doughnut,
            Polar_Area
        }

        /// <summary>
        /// Filter Constructor
        /// </summary>
        /// <param name="columnName">data field of the column</param>
        /// <param name="columnGivenName">header text of the column</param>
        /// <param name="value">value to compare with</param>
        /// <param name="evaluator">comparison</param>
        /// <param name="filterOperator">join to the next filter</param>
        public Filter(string columnName, string columnGivenName, string value, Evaluator evaluator, Operator filterOperator)
        {
            ColumnName = columnName;
            ColumnGivenName = columnGivenName;
            FilterValue = value;
            FilterEvaluator = evaluator;
            FilterOperator = filterOperator;
        }

        /// <summary>
        /// Filter Properties
        /// </summary>
        public string ColumnName { get; private set; }
        public string ColumnGivenName { get; private set; }
        public string FilterValue { get; private set; }
        public Evaluator FilterEvaluator { get; private set; }
        public Operator FilterOperator { get; private set; }
    }
}
