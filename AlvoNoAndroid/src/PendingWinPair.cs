/*
 * Holds a jackpot hit paired with a Triggered flag. The constructor sets both, and the public
 * setters leave them changeable afterwards.
 */
using CommonShared;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using Contracts;
using static Logging;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace AlvoNo
{
  public class PendingWinPair
  {
    public JackpotHit Jackpot { get; set; }
    public bool Triggered { get; set; }

    public PendingWinPair(JackpotHit jackpot, bool triggered)
    {
      Jackpot = jackpot;
      Triggered = triggered;
    }
  }
}
