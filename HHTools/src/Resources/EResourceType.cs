namespace HHTools.Resources
{
    /// <summary>
    /// Indexes AppSettings.GlobalResourceType and the project file's ResourcesTypes, so the order is
    /// the order AppSettings.Startup registers the types in, with Unknown at None. The types after
    /// None have no registered resource type and are only used to pick editors and source folders.
    /// </summary>
    public enum EResourceType
    {
        ParticleEffect, Mesh, Material, Texture, TextureAtlas, Font, VectorField, Sound, SimCache,
        Animation, Video, Alembic, None, Level, MaterialProxy, Model, Entity
    }

    /// <summary>
    /// The kind of resource a path property points at (PropertyItem.Attributes); the values match
    /// EResourceType so that the resource selector can filter on that type's extensions.
    /// </summary>
    public enum EResourcePathType
    {
        ParticleEffect = EResourceType.ParticleEffect, Mesh, Material, Texture, TextureAtlas, Font,
        VectorField, Sound, SimCache, Animation, Video, Alembic, None
    }
}
