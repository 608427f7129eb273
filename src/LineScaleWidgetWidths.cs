/// <summary>
/// Width types of LineScaleWidget, by the names the widget uses.
/// </summary>
public static class LineScaleWidgetWidths
{
	public const LineScaleInfoData.WidthType long_width = LineScaleInfoData.WidthType.Long;
}
