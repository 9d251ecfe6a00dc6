using PelraRen.WPF.DataAccess.DbModel;

namespace PelraRen.WPF.DataAccess.DbInterfaces;

public interface IPfmRepository
{
    /// <summary>
    /// Static abstract member: implementations provide the create statement used to set up the
    /// table.
    /// </summary>
    static abstract string Schema { get; }
    
    /// <summary>
    /// Retrieves PFM records by account ID.
    /// </summary>
    /// <param name="accountId">Account identifier.</param>
    /// <returns>A collection of matching <see cref="Pfm"/> records.</returns>
    IEnumerable<Pfm> GetByAccountId(int accountId);

    /// <summary>
    /// Retrieves a PFM record by its primary key.
    /// </summary>
    /// <param name="id">Primary key of the record.</param>
    /// <returns>The matching <see cref="Pfm"/>, or null if not found.</returns>
    Pfm? GetById(int id);

    /// <summary>
    /// Inserts a new PFM record into the database.
    /// </summary>
    /// <param name="record">The <see cref="Pfm"/> to insert.</param>
    /// <returns>The inserted record’s ID.</returns>
    int Insert(Pfm record);

    /// <summary>
    /// Updates an existing PFM record.
    /// </summary>
    /// <param name="record">The <see cref="Pfm"/> with updated values.</param>
    /// <returns>True if the update succeeded; false otherwise.</returns>
    bool Update(Pfm record);

    /// <summary>
    /// Deletes a PFM record by its primary key.
    /// </summary>
    /// <param name="id">Primary key of the record to delete.</param>
    /// <returns>True if deleted; false if not found.</returns>
    bool Delete(int id);
    
    /// <summary>
    /// Deletes all PFM records associated with the specified account ID.
    /// </summary>
    /// <param name="accountId">Account identifier whose PFM records should be removed.</param>
    /// <returns>The number of records deleted.</returns>
    int DeleteByAccountId(int accountId);
}
