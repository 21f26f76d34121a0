/*
 * Declares SceneState, seven values from Hidden (0) to Remove (6), and SortCriterium, which offers
 * Rank, Level and Class as sort keys.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Steamworks;

namespace PrineFen
{
	public enum SceneState
	{		
		Hidden,
		
		Initialize,
		FadeIn,
		Active,
		FadeOut,
		FadeOutAndRemove,
		Remove
	}

    public enum SortCriterium
    {
        Rank,
        Level,
        Class
    }
}
