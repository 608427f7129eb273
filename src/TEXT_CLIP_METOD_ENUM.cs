/// <summary>
/// Where FXF text is cut when it is clipped: after the last whole character or the last whole
/// word. Only the type is used by the code; the values are not read.
/// </summary>
public enum TEXT_CLIP_METOD_ENUM
{
	CLIP_BY_CHAR,
	CLIP_BY_WORD
}
