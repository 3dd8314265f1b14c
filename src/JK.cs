namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Class to keep the pairs of indexes of the dfs2 layer
    /// </summary>
    public class JK
    {
        /// <summary>
        /// Column index along the grid x axis, as computed from the coordinate rounding.
        /// </summary>
        private int _j;

        /// <summary>
        /// Gets or sets the j.
        /// </summary>
        /// <value>
        /// The j.
        /// </value>
        public int J { get{ return _j;} set{ _j = value; } }
        /// <summary>
        /// Row index along the grid y axis.
        /// </summary>
        private int _k;

        /// <summary>
        /// Gets or sets the k.
        /// </summary>
        /// <value>
        /// The k.
        /// </value>
        public int K { get { return _k; } set { _k = value; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="JK"/> class.
        /// </summary>
        /// <param name="j">The j.</param>
        /// <param name="k">The k.</param>
        public JK(int j, int k)
        {
            _j = j;
            _k = k;
        }
   }
}
