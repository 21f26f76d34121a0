/*
 * One step of a scripted sequence: when it fires by time or by turn, its target, condition and
 * type, and optional fields such as name, pose, movement, camera mode, sound condition, character
 * identification and text. Optional fields may be absent from content and then keep their
 * defaults.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ValsaRel
{
    public class EventData
    {
        public int time;	// In milliseconds
	    [ContentSerializer(Optional = true)]
	    public int turn;
	    public EventTarget target;
	    public EventCondition condition;
	    public EventType type;

	    [ContentSerializer(Optional = true)]
	    public int id; 	// Event target

	    // Used for some event types
	    [ContentSerializer(Optional = true)]
	    public string name;
	    [ContentSerializer(Optional = true)]
	    public EventPose pose;
	    [ContentSerializer(Optional = true)]
	    public EventMovement movement;
        [ContentSerializer(Optional = true)]
	    public EventCameraMode cameraMode;
        [ContentSerializer(Optional = true)]
	    public EventSoundCondition soundCondition;
	    [ContentSerializer(Optional = true)]
	    public EventCharacterIdentification characterIdentification;
	    [ContentSerializer(Optional = true)]
	    public string text;
    }
}
