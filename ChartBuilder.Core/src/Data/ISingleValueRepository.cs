using System.Threading.Tasks;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Data
{
    /// <summary>
    /// Generic Interface for Data Access Repositories working with single value storage and retrieval operations.
    /// Intended primarily for storing objects where only a single instance of the object will be stored in a given 
    /// application.
    /// 
    /// This may be apparent, because differing from IRepository<T>, the methods in this Interface do not have an
    /// signature that contains an unique identifier.
    /// </summary>
    /// <typeparam name="T">Type of object the Repository is operating with</typeparam>
    public interface ISingleValueRepository<T>
    {
        /// <summary>
        /// Compares the Id of the token payload with the underlying data store. If the Id does not exist, the token is
        /// stored in the underlying data store. If the Id already exists, the stored token is updated with the provided value.
        /// </summary>
        /// <param name="item">Single item to store in the Repository</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task SaveAsync(T item, ContextType context);
        /// <summary>
        /// Indicates wether or not data is present in the underlying data store
        /// </summary>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task with a boolean indicating whether data exists in the underlying data store</returns>
        Task<bool> ExistsAsync(ContextType context);
        /// <summary>
        /// Retrieves the stored value from the underlying data store
        /// </summary>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task containing the underlying stored value or null if the underlying data store is empty</returns>
        Task<T> GetAsync(ContextType context);

        /// <summary>
        /// Removes all records from the underlying data store of type T
        /// </summary>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task DeleteAsync(ContextType context);
    }
}
