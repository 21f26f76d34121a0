/*
 * Pairs a help image and caption with the command it describes; the three-argument constructor
 * uses the one command for both the left and the right side.
 */
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public struct CommandHelp
    {        
        public Texture2D Image;
        public string Text;
        public Command CommandLeft;
        public Command CommandRight;
        public CommandHelp(Texture2D image, string text, Command command) {
            this.Image = image;
            this.Text = text;
            this.CommandLeft = command;
            this.CommandRight = command;
        }
        public CommandHelp(Texture2D image, string text, Command commandLeft, Command commandRight) {
            this.Image = image;
            this.Text = text;
            this.CommandLeft = commandLeft;
            this.CommandRight = commandRight;
        }
    }
}
