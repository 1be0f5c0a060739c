/*
 * Pairs a display name with the IFilter a search uses, and both are fixed once the constructor
 * sets them.
 */
using MineTro.Search;
using MineTro.Data;

namespace MineTro.Find
{
    public class SearchTarget
    {
        public SearchTarget(string name, IFilter filter)
        {
            TargetName = name;
            Filter = filter;
        }

        public string TargetName { get; private set; }
        public IFilter Filter { get; private set; }
    }
}
