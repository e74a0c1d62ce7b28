/*
 * Treats two pages as equal when their Link strings match. The hash also comes from Link, so Link
 * must be non-null.
 */
using System.Collections.Generic;

namespace MassPlanner.Domain
{
    class PageEqualityComparer : IEqualityComparer<Page>
    {
        #region Implementation of IEqualityComparer<in Page>

        public bool Equals(Page x, Page y)
        {
            return x.Link == y.Link;
        }

        public int GetHashCode(Page obj)
        {
            return obj.Link.GetHashCode();
        }

        #endregion
    }
}
