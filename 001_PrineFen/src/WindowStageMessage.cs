/*
 * Shows a 600 by 144 dialogue message, optionally with the speaker's face and name on the left or
 * the right. A timeout of 500 ms counts down in Update by elapsed game time. When it reaches zero
 * the window refreshes. From then until acknowledged is set from outside, an icon at the lower
 * right prompts the player. An acknowledged message is drawn in a dimmed color.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using ValsaRel;

namespace PrineFen
{
    class WindowStageMessage : Window
    {
        public Character speaker;
        private string text;
        public double timeout;
        public bool acknowledged;
        private int speakerPosition;

        // speakerPosition == 0 -> no face, 1 -> face on left, 2 -> face on right
        public WindowStageMessage(Game game, int x, int y, Character speaker, string text, int speakerPosition) : base(game, x, y, 600, 144)
        {
            this.text = text;
            this.speaker = speaker;
            this.speakerPosition = speakerPosition;
            skinOpacity = 0;
            backOpacity = 0;
            // Milliseconds, since Update subtracts TotalMilliseconds.
            timeout = 500;
            acknowledged = false;
        }

        /// <summary>
        /// Loaded in LoadContent and drawn only as the prompt icon.
        /// </summary>
        public Texture2D a;
        protected override void LoadContent()
        {
            base.LoadContent();
            a = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-A-icon");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (timeout > 0) {
                double elapsedTime = gameTime.ElapsedGameTime.TotalMilliseconds;            
                // Clamping at zero makes the equality test exact. With 10 ms left and a 16.7 ms
                // frame, timeout becomes 0 and Refresh runs once; later frames skip this block.
                timeout = Math.Max(0, timeout - elapsedTime);
                if (timeout == 0) {
                    Refresh();
                }
            }
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
            Color color = acknowledged ? disabledColor192 : Color.White;
            
            // The panel stops 24 pixels short of the bottom, leaving the row where the icon is
            // drawn.
            DrawFrame(spriteBatch, new Rectangle(0, 0, innerWidth, innerHeight - 24), skinBrownPanel, color, 0.000001f);
            
            Rectangle speakerFaceRectangle = new Rectangle();
            Rectangle speakerNameRectangle = new Rectangle();
            Rectangle messageRectangle = new Rectangle();

            // Position 1 puts a 96-pixel face at x = 12 and starts the text at x = 112. Position 2
            // puts the face at x = 492 and the text at x = 12. Both narrow the text by 100 pixels.
            // The height is 24 per wrapped line, so three lines give 72. Any other value leaves
            // all rectangles empty.
            switch (speakerPosition) {
                case 0:
                    messageRectangle = new Rectangle(12, 12, innerWidth - 24, 24 * Utils.NumWrappedLines(font, text, innerWidth - 24));
                    break;
                case 1:
                    speakerFaceRectangle = new Rectangle(12, 12, 96, 96);
                    speakerNameRectangle = new Rectangle(12, 12 + 72, 96, 24);
                    messageRectangle = new Rectangle(12 + 96 + 4, 12, innerWidth - 24 - 96 - 4, 24 * Utils.NumWrappedLines(font, text, innerWidth - 24 - 96 - 4));
                    break;
                case 2:
                    speakerFaceRectangle = new Rectangle(12 + 480, 12, 96, 96);
                    speakerNameRectangle = new Rectangle(12 + 480, 12 + 72, 96, 24);
                    messageRectangle = new Rectangle(12, 12, innerWidth - 24 - 96 - 4, 24 * Utils.NumWrappedLines(font, text, innerWidth - 24 - 96 - 4));
                    break;
            }
            
            // With no speaker only the message is drawn; with position 0 the face rectangles are
            // empty anyway.
            if (speaker != null) {
                spriteBatch.Draw(speaker.Face, speakerFaceRectangle, speaker.Face.Bounds, color, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                DrawText(spriteBatch, font, speaker.name, speakerNameRectangle, color, textBorderColor, 0.2f);
            }
            
            int n = 0;
            // The text is wrapped to the chosen rectangle width; the line count returned in n is
            // not used.
            DrawText(spriteBatch, font, Utils.WrapText(font, text, messageRectangle.Width, out n), messageRectangle, color, textBorderColor, 0.1f);
            
            // The icon shows only after the timeout has run out and before the message is
            // acknowledged.
            if (timeout == 0 && !acknowledged) {                
                spriteBatch.Draw(a, new Rectangle(innerWidth - 36, innerHeight - 24, 24, 24), a.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);
            }
        }
    }
}
