using System.Linq;
using System.Collections.Generic;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// A strongly typed collection of <see cref="LfPage"/> objects.
    /// </summary>
    public class PageStore : System.Collections.CollectionBase
    {
        /// <summary>
        /// This method adds the specified $(ItemName) to the Items collection.
        /// <param name="Page"> The page object to be added to the collection.</param>
        /// <returns> Returns int.<para>The position into which the $(ItemName) was inserted.</para></returns>
        /// </summary>
        public int Add(LfPage Page)
        { return (List.Add(Page)); }
        /// <summary>
        /// This method removes the first occurrence of a specific object from the System.Collections.ArrayList.
        /// <param name="Page">The LfPage to remove from the System.Collections.ArrayList.</param>
        /// </summary>
        public void Remove(LfPage Page)
        { List.Remove(Page); }
        /// <summary>
        /// This property indexes the current $(ItemName) object.
        /// <param name="index">Represents the position of the item in the Collection.</param>
        ///  returns>Returns the $(ItemName) located at the index.</ returns>
        /// </summary>
        public LfPage this[int index]
        {
            get
            {
                // An index outside the list throws ArgumentOutOfRangeException from the underlying
                // list.
                return ((LfPage)(List[index]));
            }
        }
        /// <summary>
        /// Helper function that generates a new LFPage object.
        /// </summary>
        /// <returns> a new LFPage object </returns>
        public LfPage New()
        {
            // The page is only constructed, not stored. Pass it to Add to keep it in this
            // collection.
            return (new LfPage());
        }

    }
}
