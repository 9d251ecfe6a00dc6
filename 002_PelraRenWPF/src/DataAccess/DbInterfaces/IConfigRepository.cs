namespace PelraRen.WPF.DataAccess.DbInterfaces;

public interface IConfigRepository
{
    /// <summary>
    /// Each implementation supplies its table schema as a static member, readable through a generic
    /// parameter constrained to this interface.
    /// </summary>
    static abstract string Schema { get; }
    
    /// <summary>
    /// Retrieves the string value associated with the specified key.
    /// </summary>
    string Get(string key);

    /// <summary>
    /// Creates or updates a key-value pair in the configuration store.
    /// </summary>
    void Set(string key, string value);

    /// <summary>
    /// Determines whether a configuration key exists in the store.
    /// </summary>
    bool Exists(string key);

    /// <summary>
    /// Removes the specified key from the configuration store.
    /// </summary>
    bool Delete(string key);
    
    /// <summary>
    /// Retrieves all key-value pairs stored in the configuration table.
    /// </summary>
    IDictionary<string, string> GetAll();
}
