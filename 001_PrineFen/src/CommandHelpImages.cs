using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    /// <summary>
    /// Command help pictures shared by every scene, the same ones SceneBase loads for itself.
    /// LoadContent must run before they are used.
    /// </summary>
    public static class CommandHelpImages
    {
        public static Texture2D a, b, lbrb, dLeftRight, scroll;

        public static void LoadContent(ContentManager content)
        {
            a = content.Load<Texture2D>(Paths.PICTURE + "Letter-A-icon");
            b = content.Load<Texture2D>(Paths.PICTURE + "Letter-B-icon");
            lbrb = content.Load<Texture2D>(Paths.PICTURE + "40px-Bumper_left-right");
            dLeftRight = content.Load<Texture2D>(Paths.PICTURE + "DLeftRight");
            scroll = content.Load<Texture2D>(Paths.PICTURE + "mouse scroll");
        }
    }
}
