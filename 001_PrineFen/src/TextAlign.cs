/*
 * Declares two text options: TextAlign picks left, center or right placement, and TextEffect picks
 * plain, bordered or shadowed drawing.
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
	public enum TextAlign
	{
		Left, Center, Right
	}
	
	public enum TextEffect
	{
		Plain, Bordered, Shadowed
	}
}
