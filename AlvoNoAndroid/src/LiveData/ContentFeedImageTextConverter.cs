/*
 * Declares an ImageTextConverter subclass whose parameterless constructor only calls the base
 * constructor.
 */
using ContentManager.DataModel;

namespace AlvoNo.LiveData
{
    public class ContentFeedImageTextConverter : ImageTextConverter
    {
        public ContentFeedImageTextConverter()
            : base(){
        }
    }
}
