/// <summary>
/// Vertical alignment of FXF text inside its text field; the sibling of HORIZONTAL_ALIGMENT_ENUM.
/// </summary>
public enum VERTICAL_ALIGMENT_ENUM
{
	V_ALIGN_TOP,
	V_ALIGN_MID,
	V_ALIGN_BOTTOM
}
