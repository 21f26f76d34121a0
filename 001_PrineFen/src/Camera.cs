/*
 * Moves a view point toward a target on every Update at one of three speeds, and keeps an animated
 * zoom factor. Update steps the point, advances the zoom transition and recomputes offset from the
 * point, the zoom and the screen center.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using ValsaRel;

namespace PrineFen
{
    public class Camera
    {
        /// <summary>
        /// ZoomIn and ZoomOut step through this table; index 2 holds the starting value 1.
        /// </summary>
        private float[] zoomLevels = {0.5f, 0.75f, 1f, 1.5f, 2.0f};
        private Transition zoom = new Transition(1.0f);
        
        private int zoomLevelIndex;
        
        public float Zoom { get { return zoom.Value; } }
        public int rotation;
        
        public Point offset;
        private Point pointedLocation;
        
        public Point PointedLocation {
            get { return pointedLocation;  }
            // Setting the point also resets the float copy and the target, so the camera jumps
            // there and is already on target.
            set { pointedLocation = value; floatPointedLocation = pointedLocation.ToVector2(); targetLocation = pointedLocation; }
        }
        private Vector2 floatPointedLocation;

        public Point TargetLocation { set { targetLocation = value; } }
        private Point targetLocation;
        public Point screenCenter;
        public CameraSpeed speed = CameraSpeed.Fast;
        
        public Camera(Point screenCenter, Point initialPointedLocation)
        {
            this.screenCenter = screenCenter;
            this.pointedLocation = initialPointedLocation;
            targetLocation = initialPointedLocation;
            floatPointedLocation.X = pointedLocation.X;
            floatPointedLocation.Y = pointedLocation.Y;
            zoomLevelIndex = 2;
            offset.X = (int) (pointedLocation.X / Zoom - screenCenter.X);
		    offset.Y = (int) (pointedLocation.Y / Zoom - screenCenter.Y);
        }
        
        public void Update(GameTime gameTime)
        {
            float delta = (float) gameTime.ElapsedGameTime.TotalMilliseconds;
            if (speed == CameraSpeed.Instant) {
                pointedLocation.X = targetLocation.X;
                pointedLocation.Y = targetLocation.Y;
            } else if (speed == CameraSpeed.Slow) {
                // Slow mode moves a fraction delta / 300 of the gap, after Utils.LimitMagnitude
                // bounds that gap with 10 and 120.
                floatPointedLocation.X += ((float) delta / 300) * Utils.LimitMagnitude(targetLocation.X - floatPointedLocation.X, 10, 120);
        		floatPointedLocation.Y += ((float) delta / 300) * Utils.LimitMagnitude(targetLocation.Y - floatPointedLocation.Y, 10, 120);
        		pointedLocation.X = (int) Math.Round(floatPointedLocation.X, 0);
        		pointedLocation.Y = (int) Math.Round(floatPointedLocation.Y, 0);
            } else if (speed == CameraSpeed.Fast) {
                // Fast mode closes a fraction delta / 200 of the remaining gap, so at 16 ms per
                // frame each step covers 8% of it.
                floatPointedLocation.X += ((float) delta / 200) * ((targetLocation.X - floatPointedLocation.X));
        		floatPointedLocation.Y += ((float) delta / 200) * ((targetLocation.Y - floatPointedLocation.Y));
        		pointedLocation.X = (int) Math.Round(floatPointedLocation.X, 0);
        		pointedLocation.Y = (int) Math.Round(floatPointedLocation.Y, 0);
            }
            zoom.Update(gameTime);
            // With the point at (800, 600), zoom 1 and the center at (400, 300), offset is (400,
            // 300).
            offset.X = (int) (pointedLocation.X / Zoom - screenCenter.X);
		    offset.Y = (int) (pointedLocation.Y / Zoom - screenCenter.Y);
        }
    	
    	public void ZoomIn() 
    	{ 
    		zoomLevelIndex = Math.Max(zoomLevelIndex - 1, 0); 
    		zoom.Value = zoomLevels[zoomLevelIndex];
    	}
    	public void ZoomOut() 
    	{ 
    		// Stops at index 3, so the 2.0 level is reached only through Pan.
    		zoomLevelIndex = Math.Min(zoomLevelIndex + 1, 3);
    		zoom.Value = zoomLevels[zoomLevelIndex];
    	}
        
        public void Pan()
		{
		    // The 2-second transition time stays set for later zoom changes.
		    zoom.transitionTime = TimeSpan.FromSeconds(2);
			zoom.Value = zoomLevels[4];
		}
		
		public void InstantSetZoom(float value) { zoom.Set(value); }
		
		/// <summary>
		/// Exact Point equality; under Slow and Fast it depends on the rounded point reaching the
		/// target.
		/// </summary>
		public bool IsOnTarget() { return targetLocation == pointedLocation; }
    }
}
