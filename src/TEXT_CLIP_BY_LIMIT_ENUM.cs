/// <summary>
/// How FXF text is cut when it does not fit its text field; MULTI_LINE_NO_CLIP is the default of a
/// new label.
/// </summary>
public enum TEXT_CLIP_BY_LIMIT_ENUM
{
	NO_CLIP,
	ONE_LINE_CLIP,
	MULTI_LINE_CLIP,
	MULTI_LINE_NO_CLIP,
	ATTACH_POINT
}
