namespace DigitalOpus.MB.Core
{
    /// <summary>
    /// Ordered from silent to most verbose, so a numeric comparison between levels works.
    /// </summary>
    public enum MB2_LogLevel
    {
        /// <summary>
        /// Values run from 0 to 5. Inserting a level shifts every level after it.
        /// </summary>
        none,error,warn,info,debug,trace
    }

    /// <summary>
    /// Where the baked meshes and material will be output to
    /// </summary>
    public enum MB2_OutputOptions
    {
        /// <summary>
        /// Combined mesh and material will be bachend into the object (not recommended)
        /// </summary>
        bakeIntoSceneObject,
        /// <summary>
        /// Combined mesh and materials will be created as assets in the same folder as the scene.
        /// </summary>
        bakeMeshAssetsInPlace,
        /// <summary>
        /// Combined mesh and materials will be created as assets and added to existing prefab.
        /// </summary>
        bakeIntoPrefab
    }

    /// <summary>
    /// Ordered from no checks to the fullest, with implicit values 0 to 2.
    /// </summary>
    public enum MB2_ValidationLevel
    {
        none,quick,robust
    }

    /// <summary>
    /// Implicit values 0 to 2. Serialized baker settings store the number, so add members only at
    /// the end.
    /// </summary>
    public enum MB2_PackingAlgorithmEnum
    {
        UnitysPackTextures,
        MeshBakerTexturePacker,
        MeshBakerTexturePacker_Fast
    }

    /// <summary>
    /// Specify how mesh baker should deal with UV2/lightmap UVs. This will affect, quality, speed and memory use.
    /// </summary>
    public enum MB2_LightmapOptions
    {
        /// <summary>
        /// Will preserve lightmapping. un-modified UV2s can be used with any atlased texture.
        /// Not recommended: can cause uv2s to be generated incorrectly. Use copy_UV2_unchanged.
        /// </summary>
        preserve_current_lightmapping,
        /// <summary>
        /// Ignore UV2s on objects. Combined mesh will have and UV2 UV values will be 0,0
        /// </summary>
        ignore_UV2,
        /// <summary>
        /// Copy any UV2s unchanged. In this mode UV2s can be be included in atlas. Atlased textures will need to be tiled.
        /// </summary>
        copy_UV2_unchanged,
        /// <summary>
        /// Will use lightmap texture scale and offset (if available) to copy UV2 coordinates unchanged and atlas textures with
        /// tiling. If Scale and Offset isn't available will pack UV2s into 0..1 space. This will not work with texture swapping.
        /// </summary>
        generate_new_UV2_layout,
        /// <summary>
        /// Will copy uv2s into 0..1 space and will tile textures. No atlasing. Results will look like copy_UV2_unchanged except
        /// will only have 1 material for each submesh and each square will have one tiled image in it.
        /// </summary>
        copy_UV2_unchanged_to_separate_rects
    }
}
