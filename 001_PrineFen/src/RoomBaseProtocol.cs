/*
 * Abstract game component with no members of its own; it only passes the game through to
 * GameComponent, so derived types provide all the behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ValsaRel;
using System.Xml.Serialization;
using BelveVik;

namespace PrineFen
{
    public abstract class RoomBaseProtocol : GameComponent
    {
        public RoomBaseProtocol(Game game)
            : base(game)
        { }
    }
}
