/*
 * Enumerates six control values, Player1 through Player4 followed by AI and Remote, numbered 0 to
 * 5 by default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Steamworks;
using ValsaRel;

namespace PrineFen
{
	public enum PartyControl
	{
		Player1, Player2, Player3, Player4, AI, Remote
	}
}
