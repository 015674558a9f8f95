/// <summary>
/// Declared in the global namespace, not LorbeRel, like ReleaseType below.
/// </summary>
public enum MediaErrorStatus
{
    FileMissing,
    InvalidFile
}

public enum ReleaseType
{
    New,
    Added,
    Fixed,
    Removed,
    Improved,
    Updated,
    Disabled,
    Reorganized,
    Deprecated
}

namespace LorbeRel
{
    /// <summary>
    /// NONE is declared last, so default(CodeMode) is QR_CODE, not NONE.
    /// </summary>
    public enum CodeMode
    {
        QR_CODE,
        EAN_13,
        EAN_8,
        CODE_128,
        NONE
    }

    /// <summary>
    /// NONE comes first here, so default(ExtensionType) is NONE; JPG and JPEG are separate members.
    /// </summary>
    public enum ExtensionType
    {
        NONE,
        MP4,
        AMP4,
        JPG,
        PNG,
        JPEG,
        TIFF,
        GIF,
        CSV,
        DB,
        SQL,
        JSON,
        XLSX,
        XLS
    }
}
