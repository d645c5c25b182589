namespace SolidWorks.Interop.swconst
{
    /// <summary>
    /// String user preferences (ISldWorks.Get/SetUserPreferenceStringValue).
    /// </summary>
    public enum swUserPreferenceStringValue_e
    {
        swFileLocationsDocumentTemplates = 6,
        swDefaultTemplatePart = 8,
        swDefaultTemplateAssembly = 9,
        swDefaultTemplateDrawing = 10,
        swFileLocationsMaterialDatabases = 28,
        swFileLocationsWeldmentProfiles = 29
    }

    /// <summary>
    /// Document types (ISldWorks.OpenDoc).
    /// </summary>
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY = 2,
        swDocDRAWING = 3
    }

    /// <summary>
    /// Custom property types (ModelDoc2.AddCustomInfo3).
    /// </summary>
    public enum swCustomInfoType_e
    {
        swCustomInfoText = 30
    }

    /// <summary>
    /// Save-as file versions (IModelDocExtension.SaveAs).
    /// </summary>
    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion = 0
    }

    /// <summary>
    /// Save-as options (IModelDocExtension.SaveAs).
    /// </summary>
    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Silent = 1
    }
}
