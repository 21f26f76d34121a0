/*
 * Fills a Player's id, name and avatar from the running Steam client through Steamworks.
 * SetSteamAvatar builds the avatar from Steam only when player.Id is nonzero and Steam already
 * holds the user's information; otherwise it loads a bundled placeholder texture. SetPlayerAvatar
 * copies the small avatar's RGBA pixels into a new Texture2D.
 */
using System;

using Steamworks;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BelveVik
{
    public class Steam
    {
        public static void SetSteamAvatar(Player player, GraphicsDevice graphics, Game game)
        {
            // RequestUserInformation returns false when the data is already available, so the
            // avatar can be read at once; true means a request has just started, and the
            // placeholder is used instead.
            if (player.Id > 0 && !SteamFriends.RequestUserInformation(new CSteamID(player.Id), false))
            {
                SetPlayerAvatar(player, new CSteamID(player.Id), graphics);
            }
            else
                player.Avatar = game.Content.Load<Texture2D>("Resources/Pictures/Faces/NoAvatar");      
        }
        public static void SetMySteamId(Player player)
        {
            player.Id = SteamUser.GetSteamID().m_SteamID;
        }
        public static void SetMySteamUsername(Player player)
        {
            player.Username = SteamFriends.GetPersonaName();
        }
        public static void SetMySteamAvatar(Player player, GraphicsDevice graphics, Game game)
        {
            SetSteamAvatar(player, graphics, game);   
        }
        private static void SetPlayerAvatar(Player player, CSteamID csteamid, GraphicsDevice graphics)
        {
            // Any exception leaves player.Avatar as it was.
            try
            {
                int avatar = SteamFriends.GetSmallFriendAvatar(csteamid);
                uint width;
                uint height;

                SteamUtils.GetImageSize(avatar, out width, out height);

                // Four bytes per pixel, RGBA: a 32×32 avatar needs 4096 bytes.
                int size = (int)(4 * width * height);
                byte[] pAvatarRGBA = new byte[size];

                SteamUtils.GetImageRGBA(avatar, pAvatarRGBA, size);

                player.Avatar = new Texture2D(graphics, (int)width, (int)height);
                player.Avatar.SetData<byte>(pAvatarRGBA);
            }
            catch (Exception) { }
        }
    }
}
