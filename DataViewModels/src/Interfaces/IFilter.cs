using System.Collections.Generic;

namespace DataViewModels.Interfaces
{
    /// <summary>
    /// Filters lists of reference-type items; Id identifies it and Description labels it.
    /// </summary>
    public interface IFilter<T> where T : class
    {
        int Id { get; }

        IList<T> Filter(IList<T> list);

        string Description { get; }
    }
}
