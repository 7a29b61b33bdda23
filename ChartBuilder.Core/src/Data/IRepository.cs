using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Data
{
    /// <summary>
    /// Generic Interface for Data Access Repositories working with CRUD operations
    /// </summary>
    /// <typeparam name="T">Type of object the Repository is operating with</typeparam>
    public interface IRepository<T> where T : new()
    {
        /// <summary>
        /// Compares the Id of the passed object to the Ids of the existing underlying data store. If the Id
        /// does not exist, then the object will be inserted into the underlying datastore. If it does exist, then the
        /// object will be updated with the new values in the underlying datastore.
        /// </summary>
        /// <param name="value">The object to be inserted or updated into the underlying datastore</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task SaveAsync(T value, ContextType context = ContextType.Account);
        /// <summary>
        /// Compares the Ids of each of the objects in the passed list to the Ids of the existing underlying data store. If the Id
        /// does not exist, then the object will be inserted into the underlying datastore. If it does exist, then the
        /// object will be updated with the new values in the underlying datastore.
        /// </summary>
        /// <param name="values">List containing the objects to be inserted or updated into the underlying datastore</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task SaveAsync(List<T> values, ContextType context = ContextType.Account);
        /// <summary>
        /// Attempts to retrieve an object of type T from the underlying datastore based on the passed Id.
        /// </summary>
        /// <param name="id">Unique identifier of an object of type T</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task containing the object of type T that was successfully retrieved from the underlying datastore or null if not found</returns>
        Task<T> GetAsync(int id, ContextType context = ContextType.Account);
        /// <summary>
        /// Attempts to retrieve a List of objects of type T matching the list of ids from the underlying datastore.
        /// </summary>
        /// <param name="ids">List of unique identifiers for objects of type T</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task containing the List of objects of type T that were successfully retrieved from the underlying datastore</returns>
        Task<List<T>> GetAsync(IEnumerable<int> ids, ContextType context = ContextType.Account);
        /// <summary>
        /// Retrieves all objects of type T present in the underlying datastore
        /// </summary>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task containing a List of objects of type T that were successfully retrieved from the underlying datastore</returns>
        Task<List<T>> GetAllAsync(ContextType context = ContextType.Account);
        /// <summary>
        /// Performs a DELETE operation on the data record in the underlying datastore that matches the passed id
        /// </summary>
        /// <param name="id">Unique identifier for an object of type T</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task DeleteAsync(int id, ContextType context = ContextType.Account);
        Task DeleteAsync(IEnumerable<int> ids, ContextType context = ContextType.Account);
        /// <summary>
        /// Performs a DELETE ALL operation on the underlying datastore on all data records of type T
        /// </summary>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task</returns>
        Task DeleteAllAsync(ContextType context = ContextType.Account);
        /// <summary>
        /// Checks to see if an object of type T with the passed Id exists in the underlying data store
        /// </summary>
        /// <param name="id">Unique identifier for an object of type T</param>
        /// <param name="context">Context Identifier for the underlying datastore</param>
        /// <returns>An async Task containing a boolean, true indicating an object of type T matching the passed Id exists
        /// otherwise the Task returns false</returns>
        Task<bool> ExistsAsync(int id, ContextType context = ContextType.Account);
    }
}
