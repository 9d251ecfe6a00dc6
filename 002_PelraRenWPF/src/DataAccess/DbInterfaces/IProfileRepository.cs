using PelraRen.WPF.DataAccess.DbModel;

namespace PelraRen.WPF.DataAccess.DbInterfaces;

public interface IProfileRepository
{
    /// <summary>
    /// Profiles own PFM records via account id; removing a profile with readings relates to
    /// ErrorCode.Profile.DeleteDependency.
    /// </summary>
    static abstract string Schema { get; }
    
    /// <summary>
    /// Retrieves all user profiles from the database.
    /// </summary>
    /// <returns>A collection of <see cref="Profile"/> objects.</returns>
    IEnumerable<Profile> GetAll();

    /// <summary>
    /// Retrieves a user profile by its unique identifier.
    /// </summary>
    /// <param name="id">The primary key of the profile.</param>
    /// <returns>The matching <see cref="Profile"/>, or null if not found.</returns>
    Profile? GetById(int id);

    /// <summary>
    /// Inserts a new user profile into the database.
    /// </summary>
    /// <param name="profile">The <see cref="Profile"/> to insert.</param>
    /// <returns>The newly inserted profile’s ID.</returns>
    int Insert(Profile profile);

    /// <summary>
    /// Updates an existing user profile record.
    /// </summary>
    /// <param name="profile">The <see cref="Profile"/> with updated values.</param>
    /// <returns>True if the update succeeded; otherwise false.</returns>
    bool Update(Profile profile);

    /// <summary>
    /// Deletes a user profile by its unique identifier.
    /// </summary>
    /// <param name="id">The primary key of the profile to delete.</param>
    /// <returns>True if deleted; false if not found.</returns>
    bool Delete(int id);
}
