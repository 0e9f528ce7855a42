namespace Misarel.Entities.Filters
{
    public interface IFilter
    {
        /// <summary>
        /// Null when the filter is valid.
        /// </summary>
        string GetValidationError();
    }

    public interface IFilter<T> : IFilter
    {
    }
}
