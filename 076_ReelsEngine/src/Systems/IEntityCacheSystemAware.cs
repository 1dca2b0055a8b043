/*
 * Lets a caller inject or read the implementer's EntityCacheMappingSystem.
 */
namespace ReelsEngine.Systems
{
    public interface IEntityCacheSystemAware
    {
        EntityCacheMappingSystem EntityCacheMappingSystem { get; set; }
    }
}
