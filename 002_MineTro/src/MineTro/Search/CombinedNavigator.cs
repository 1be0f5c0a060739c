/*
 * Routes a search result to the first registered navigator that says it can show it. Navigators
 * are asked in registration order, so an earlier registration wins when several accept the same
 * result.
 */
using System.Collections.Generic;

namespace MineTro.Search
{
    /// <summary>
    /// Navigates with the first registered navigator that can show the result.
    /// </summary>
    public class CombinedNavigator : ISearchResultNavigator
    {
        private readonly List<ISearchResultNavigator> _navigators = new List<ISearchResultNavigator>();

        public void Register(ISearchResultNavigator navigator)
        {
            _navigators.Add(navigator);
        }

        public void Unregister(ISearchResultNavigator navigator)
        {
            _navigators.Remove(navigator);
        }

        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            return Find(obj) != null;
        }

        public void NavigateTo(SearchResultDescriptor obj)
        {
            ISearchResultNavigator navigator = Find(obj);
            if (navigator != null)
                navigator.NavigateTo(obj);
        }

        /// <summary>
        /// Returns the first navigator that accepts, or null when none does. A null result makes
        /// CanNavigateTo false and makes NavigateTo do nothing.
        /// </summary>
        private ISearchResultNavigator Find(SearchResultDescriptor obj)
        {
            foreach (ISearchResultNavigator navigator in _navigators)
                if (navigator.CanNavigateTo(obj))
                    return navigator;
            return null;
        }
    }
}
