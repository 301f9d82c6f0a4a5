/*
 * Lists the available frame shapes, plus None.
 */
namespace AlvoNo
{
	public enum FrameStyle
	{
		None,
		Rectangle,
		Square,
		Circle
	}
}
