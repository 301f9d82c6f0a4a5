/*
 * Abstract component base that adds no members and passes its screen and content manager unchanged
 * to the base constructor.
 */
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace RENRORIX.Component
{
    public abstract class IOEventComponent : GameComponent
    {
        public IOEventComponent(IGameScreen parentScreen, IMCPContentMgr contentManager) : base(parentScreen, contentManager) { }
    }
}
