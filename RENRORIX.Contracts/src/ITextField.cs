using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Text field shown inside a band; FontColor and TextCensored are read-only.
  /// </summary>
  public interface ITextField {

    string Text { set; get; }
    bool TextVisible { get; set; }
    float FontSize { set; get; }
    Color FontColor { get; }
    CenterMode TextCenterMode { set; get; }
    bool TextCensored { get; }
    
    
	  
  }

}
