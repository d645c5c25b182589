namespace BaseData
{
    /// <summary>
    /// How a model is made; the numbers go to the server as MxType and are shared with
    /// CADSecDev.CreateModelType.
    /// </summary>
    public enum CreateType
    {
        /// <summary>
        /// The native feature model (the product's mx.mdprt archive).
        /// </summary>
        Feature = 0,
        /// <summary>
        /// The feature model, under the CAD program's name.
        /// </summary>
        SolidWorks = Feature,
        /// <summary>
        /// The feature model, under the name of the archive-only path.
        /// </summary>
        OnlyFile = Feature,
        /// <summary>
        /// The step model made by the server (.mdstp).
        /// </summary>
        Step = 1,
        /// <summary>
        /// A part driven in the CAD program.
        /// </summary>
        Part = 2,
        /// <summary>
        /// A model matched by product and SKU rather than by its job id.
        /// </summary>
        Mind = 3,
        /// <summary>
        /// A model driven again, which needs a new download.
        /// </summary>
        Drive = 4,
        /// <summary>
        /// A model made from local files only.
        /// </summary>
        LocalModel = 5
    }
}
