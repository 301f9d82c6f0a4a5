using System;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Commands forwarded to media content; SeekTo, SeekBy, SetMute, SetBalance and SetVolume carry a
  /// data value.
  /// </summary>
  public enum MediaCommands{
    Play,
    TogglePlay,
    Stop,
    Pause,
    SeekTo,
    SeekBy,
    SetMute,
    ToggleMute,
    SetBalance,
    SetVolume,

    Seek = SeekTo,
    PlayOrPause = TogglePlay,
    IsMuted = SetMute,
    Balance = SetBalance,
    Volume = SetVolume,

    COMMAND_PLAY = Play,
    COMMAND_TOGGLEPLAY = TogglePlay,
    COMMAND_STOP = Stop,
    COMMAND_PAUSE = Pause,
    COMMAND_SEEKTO = SeekTo,
    COMMAND_SEEKBY = SeekBy,
    COMMAND_MUTE_SET = SetMute,
    COMMAND_MUTE_TOGGLE = ToggleMute,
    COMMAND_SET_BALANCE = SetBalance,
    COMMAND_SET_VOLUME = SetVolume
  };
  /// <summary>
  /// Playable media that accepts the transport commands above.
  /// </summary>
  public interface IMediaControlledContent
  {
    bool Mute { get; set; }
    uint Volume { get; set; }
    void Play();
    void TogglePlay();
    void Stop();
    void Pause();
    /// <summary>
    /// SeekBy moves relative to the current position, while SeekTo moves to an absolute position.
    /// </summary>
    void SeekBy(TimeSpan timeCode);
    void SeekTo(TimeSpan timeCode);
    void ToggleMute();
    void SetBalance(float val);
  }
}
