/*
 * Has a single member, so no other entity kind has a name here.
 */
namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>VRS_EntityType.</summary>
    public enum VersionObjectType
    {
        Page = 1
    }
}
