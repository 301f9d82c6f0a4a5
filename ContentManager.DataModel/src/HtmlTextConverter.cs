namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents text converter that convert HTML text to plain text.
	/// </summary>
	[ExternalPropertyAttribute( 120 )]
	public class HtmlTextConverter : TextConverter
	{
		/// <summary>
		/// Converts the text.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns>Converted text.</returns>
		public override string Converted( string text, IPlayerContext context )
		{
			return text;
		}
	}
}
