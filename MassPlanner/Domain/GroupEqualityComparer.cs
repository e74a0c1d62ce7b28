/*
 * Treats two groups as equal when their Link strings match. The hash also comes from Link, so Link
 * must be non-null.
 */
using System.Collections.Generic;

namespace MassPlanner.Domain
{
    class GroupEqualityComparer : IEqualityComparer<Group>
    {
        #region Implementation of IEqualityComparer<in Group>

        public bool Equals(Group x, Group y)
        {
            return x.Link == y.Link;
        }

        public int GetHashCode(Group obj)
        {
            return obj.Link.GetHashCode();
        }

        #endregion
    }
}
