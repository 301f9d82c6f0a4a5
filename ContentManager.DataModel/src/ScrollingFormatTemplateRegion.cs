/*
 * A format template region that turns on text scrolling when constructed.
 */
namespace ContentManager.DataModel
{
    public class ScrollingFormatTemplateRegion : FormatTemplateRegion
    {
        public ScrollingFormatTemplateRegion()
        {
            this.ScrollsText = true;
        }
    }
}
